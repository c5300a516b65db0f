// Part of a stand-in for the Friflo.Engine.ECS library, written from the project's callers.
using System.Runtime.CompilerServices;

namespace Friflo.Engine.ECS;

/// <summary>Gives every component type a small index, used to find its pool in a store.</summary>
internal static class ComponentRegistry
{
    private static readonly Dictionary<Type, int> _indexes = new();
    private static readonly object _lock = new();

    internal static int IndexOf(Type type)
    {
        lock (_lock)
        {
            if (!_indexes.TryGetValue(type, out var index))
            {
                index = _indexes.Count;
                _indexes.Add(type, index);
            }
            return index;
        }
    }
}

internal static class ComponentType<T> where T : struct, IComponent
{
    internal static readonly int Index = ComponentRegistry.IndexOf(typeof(T));
}

/// <summary>The components of one type in one store, by entity id.</summary>
internal abstract class ComponentPool
{
    internal abstract int Count { get; }

    internal abstract bool Has(int id);

    internal abstract void Remove(int id);

    internal abstract void CopyIds(List<int> ids);
}

/// <summary>
/// Values live in fixed-size blocks that are never moved or resized, so a ref (or, for unmanaged
/// components, a pointer: those blocks are pinned) stays valid while other entities gain or lose
/// components.
/// </summary>
internal sealed class ComponentPool<T> : ComponentPool where T : struct, IComponent
{
    private const int BlockShift = 6;
    private const int BlockSize = 1 << BlockShift;

    private readonly Dictionary<int, int> _slotById = new();
    private readonly List<T[]> _blocks = new();
    private readonly Stack<int> _freeSlots = new();
    private int _nextSlot;

    internal override int Count => _slotById.Count;

    internal override bool Has(int id) => _slotById.ContainsKey(id);

    internal ref T GetRef(int id)
    {
        if (!_slotById.TryGetValue(id, out var slot))
            throw new InvalidOperationException($"Entity id: {id} has no {typeof(T).Name}.");
        return ref Slot(slot);
    }

    internal void Set(int id, in T value)
    {
        if (!_slotById.TryGetValue(id, out var slot))
        {
            slot = _freeSlots.Count > 0 ? _freeSlots.Pop() : NewSlot();
            _slotById.Add(id, slot);
        }
        Slot(slot) = value;
    }

    internal override void Remove(int id)
    {
        if (!_slotById.Remove(id, out var slot))
            return;
        Slot(slot) = default;
        _freeSlots.Push(slot);
    }

    internal override void CopyIds(List<int> ids) => ids.AddRange(_slotById.Keys);

    private ref T Slot(int slot) => ref _blocks[slot >> BlockShift][slot & (BlockSize - 1)];

    private int NewSlot()
    {
        if (_nextSlot == _blocks.Count * BlockSize)
        {
            var pinned = !RuntimeHelpers.IsReferenceOrContainsReferences<T>();
            _blocks.Add(GC.AllocateArray<T>(BlockSize, pinned));
        }
        return _nextSlot++;
    }
}
