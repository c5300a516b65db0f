// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
namespace BraviLor.Native;

/// <summary>
/// The native heap that the game and the mod share: blocks from it may be grown by either side.
/// In this stand-in it is the tracked heap of <see cref="LowLevel.NativeTrackerRepo"/>, and there
/// is only the one.
/// </summary>
public sealed class GameMemory
{
    public static GameMemory Instance { get; } = new();

    private GameMemory()
    {
    }

    internal nint Reallocate(nint ptr, nuint bytes) => LowLevel.NativeTrackerRepo.Reallocate(ptr, bytes);
}
