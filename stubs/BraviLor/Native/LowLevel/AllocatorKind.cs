// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
namespace BraviLor.Native.LowLevel;

/// <summary>Which native heap tracked allocations come from.</summary>
public enum AllocatorKind
{
    /// <summary>The process heap behind <see cref="System.Runtime.InteropServices.Marshal.AllocHGlobal(nint)"/>.</summary>
    HGlobal,
}
