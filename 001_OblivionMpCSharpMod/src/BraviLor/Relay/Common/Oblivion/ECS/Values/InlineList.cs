using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using BraviLor.Native.Container;
using BraviLor.Native.LowLevel;

namespace BraviLor.Relay.Common.Oblivion.ECS.Values;

/// <summary>
/// A list held inside a component: the items inline in a fixed storage, then how many are used.
/// Components the game reads through a pointer cannot point to memory of their own, so their lists
/// live in place, with room for <see cref="Capacity"/> items; adding past it throws.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct InlineList<T, TStorage>
    where T : unmanaged
    where TStorage : unmanaged, IStorage<T>
{
    private TStorage _items;
    private int _count;

    public static int Capacity => TStorage.Capacity;

    public readonly int Count => _count;

    /// <summary>
    /// Only the used items are reachable; the rest of the storage is not part of the list.
    /// </summary>
    public T this[int index]
    {
        readonly get => Slots[CheckIndex(index)];
        set => Slots[CheckIndex(index)] = value;
    }

    public void Add(T item)
    {
        // The span ends at the storage's capacity, so a full list throws here.
        Slots[_count] = item;
        _count++;
    }

    public void RemoveAt(int index)
    {
        CheckIndex(index);
        var slots = Slots;
        slots[(index + 1).._count].CopyTo(slots[index..]);
        _count--;
        slots[_count] = default;
    }

    public void Clear()
    {
        Slots[.._count].Clear();
        _count = 0;
    }

    /// <summary>
    /// Replaces the items with the list's, in its order.
    /// </summary>
    public void CopyFrom(in NativeList<T> items)
    {
        Clear();
        for (var i = 0; i < items.Count; i++)
        {
            Add(items[i]);
        }
    }

    /// <summary>
    /// The storage lays its values out one after another from its start, so it reads as a span of
    /// its capacity.
    /// </summary>
    private readonly Span<T> Slots =>
        MemoryMarshal.CreateSpan(ref Unsafe.As<TStorage, T>(ref Unsafe.AsRef(in _items)), TStorage.Capacity);

    private readonly int CheckIndex(int index)
    {
        if ((uint)index >= (uint)_count)
            throw new ArgumentOutOfRangeException(nameof(index), index, $"The list holds {_count} item(s).");
        return index;
    }
}
