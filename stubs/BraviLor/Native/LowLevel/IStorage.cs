// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
namespace BraviLor.Native.LowLevel;

/// <summary>
/// Fixed inline room for <see cref="Capacity"/> values of T, laid out one after another from the
/// start of the struct, so a container can hold it by value and stay unmanaged.
/// </summary>
public interface IStorage<T>
{
    static abstract int Capacity { get; }
}
