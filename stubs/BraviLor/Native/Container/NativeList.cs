// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using System.Runtime.InteropServices;

namespace BraviLor.Native.Container;

/// <summary>
/// A growable list whose items live in native memory. Its fields are the layout the game reads
/// and writes through a pointer to the list: items pointer, count, capacity. A default list is
/// empty and allocates on its first <see cref="Add"/>.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public unsafe struct NativeList<T> where T : unmanaged
{
    private T* _items;
    private int _count;
    private int _capacity;

    /// <summary>Reserves room for <paramref name="capacity"/> items up front.</summary>
    public NativeList(int capacity) : this(GameMemory.Instance, capacity)
    {
    }

    /// <summary>A list whose items are allocated from <paramref name="memory"/>.</summary>
    public NativeList(GameMemory memory, int capacity = 0)
    {
        if (capacity > 0)
        {
            _items = (T*)memory.Reallocate(0, (nuint)capacity * (nuint)sizeof(T));
            _capacity = capacity;
        }
    }

    public readonly int Count => _count;

    public readonly ref T this[int index]
    {
        get
        {
            if ((uint)index >= (uint)_count)
                throw new IndexOutOfRangeException($"Index {index} is outside the list's {_count} item(s)");
            return ref _items[index];
        }
    }

    public void Add(T item)
    {
        if (_count == _capacity)
        {
            var capacity = _capacity == 0 ? 4 : _capacity * 2;
            _items = (T*)GameMemory.Instance.Reallocate((nint)_items, (nuint)capacity * (nuint)sizeof(T));
            _capacity = capacity;
        }

        _items[_count++] = item;
    }

    /// <summary>Empties the list and keeps its memory for reuse.</summary>
    public void Clear() => _count = 0;
}
