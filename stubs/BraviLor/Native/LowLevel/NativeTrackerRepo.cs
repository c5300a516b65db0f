// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using System.Runtime.InteropServices;
using BraviLor.Native.Logging;
using Microsoft.Extensions.Logging;

namespace BraviLor.Native.LowLevel;

/// <summary>
/// Tracks every native block the managed side allocates, so that <see cref="Dispose"/> can free
/// what is still alive when the mod is unloaded instead of leaking it into the game's process.
/// </summary>
public static class NativeTrackerRepo
{
    private static readonly Lock _lock = new();
    private static readonly Dictionary<nint, nuint> _live = new();
    private static AllocatorKind _kind = AllocatorKind.HGlobal;

    /// <summary>
    /// Chooses the heap for later allocations. <paramref name="nativeTracker"/> is the native side's
    /// own tracker; this stand-in keeps its tracking on the managed side only, so it is not read.
    /// </summary>
    public static void Init(nint nativeTracker, AllocatorKind kind)
    {
        lock (_lock)
        {
            _kind = kind;
        }
    }

    /// <summary>Frees every block still tracked and logs how many there were.</summary>
    public static void Dispose()
    {
        lock (_lock)
        {
            if (_live.Count > 0)
            {
                NativeLogging.Logger.LogWarning("Freeing {Count} native block(s) ({Bytes} bytes) still alive at dispose",
                    _live.Count, _live.Values.Aggregate(0UL, (sum, size) => sum + size));
            }

            foreach (var ptr in _live.Keys)
            {
                FreeRaw(ptr);
            }

            _live.Clear();
        }
    }

    private static nint Allocate(nuint bytes)
    {
        lock (_lock)
        {
            var ptr = _kind switch
            {
                AllocatorKind.HGlobal => Marshal.AllocHGlobal(checked((nint)bytes)),
                _ => throw new ArgumentOutOfRangeException(nameof(_kind), _kind, null),
            };
            _live.Add(ptr, bytes);
            return ptr;
        }
    }

    /// <summary>Grows or shrinks a tracked block; a zero pointer allocates a new one.</summary>
    internal static nint Reallocate(nint ptr, nuint bytes)
    {
        if (ptr == 0)
        {
            return Allocate(bytes);
        }

        lock (_lock)
        {
            _live.Remove(ptr);
            var moved = _kind switch
            {
                AllocatorKind.HGlobal => Marshal.ReAllocHGlobal(ptr, checked((nint)bytes)),
                _ => throw new ArgumentOutOfRangeException(nameof(_kind), _kind, null),
            };
            _live.Add(moved, bytes);
            return moved;
        }
    }

    private static void FreeRaw(nint ptr)
    {
        switch (_kind)
        {
            case AllocatorKind.HGlobal:
                Marshal.FreeHGlobal(ptr);
                break;
        }
    }
}
