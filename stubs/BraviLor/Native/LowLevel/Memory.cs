// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using System.Runtime.CompilerServices;

namespace BraviLor.Native.LowLevel;

/// <summary>
/// A view of a native argument block: its address and the size the native side says it has.
/// Values are read and written at its start.
/// </summary>
public readonly unsafe struct Memory(nint ptr, int size)
{
    public T Read<T>() where T : unmanaged => *Start<T>();

    /// <summary>A reference into the block itself, so writes through it reach the native side.</summary>
    public ref T ReadRef<T>() where T : unmanaged => ref *Start<T>();

    public void Write<T>(T value) where T : unmanaged => *Start<T>() = value;

    private T* Start<T>() where T : unmanaged
    {
        // The block must hold a whole T; reading past its end would touch memory the caller never
        // handed over.
        if (Unsafe.SizeOf<T>() > size)
            throw new ArgumentOutOfRangeException(typeof(T).Name,
                $"{typeof(T).Name} needs {Unsafe.SizeOf<T>()} bytes, the block has {size}");
        return (T*)ptr;
    }
}
