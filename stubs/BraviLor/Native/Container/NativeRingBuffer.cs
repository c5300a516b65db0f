// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using BraviLor.Native.LowLevel;

namespace BraviLor.Native.Container;

/// <summary>
/// A first-in first-out ring of at most TStorage.Capacity values, stored inline so that a
/// component holding it stays unmanaged. Index 0 is the oldest value, Count - 1 the newest.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct NativeRingBuffer<T, TStorage>
    where T : unmanaged
    where TStorage : unmanaged, IStorage<T>
{
    private TStorage _storage;
    private int _head;
    private int _count;

    public readonly int Count => _count;
    public readonly int Capacity => TStorage.Capacity;

    /// <summary>
    /// A reference into the inline storage. It stays valid only as long as the struct holding
    /// this buffer does not move, as with a component in its pool.
    /// </summary>
    public readonly ref T this[int index]
    {
        get
        {
            if ((uint)index >= (uint)_count)
                throw new IndexOutOfRangeException($"Index {index} is outside the buffer's {_count} value(s)");
            ref var first = ref Unsafe.As<TStorage, T>(ref Unsafe.AsRef(in _storage));
            return ref Unsafe.Add(ref first, (_head + index) % TStorage.Capacity);
        }
    }

    /// <summary>Appends a value as the newest; the buffer must not be full.</summary>
    public void Push(in T value)
    {
        if (_count == TStorage.Capacity)
            throw new InvalidOperationException("The ring buffer is full");
        _count++;
        this[_count - 1] = value;
    }

    /// <summary>Drops the oldest value; the buffer must not be empty.</summary>
    public void Pop()
    {
        if (_count == 0)
            throw new InvalidOperationException("The ring buffer is empty");
        _head = (_head + 1) % TStorage.Capacity;
        _count--;
    }

    public void Clear()
    {
        _head = 0;
        _count = 0;
    }
}
