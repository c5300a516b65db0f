// Part of a stand-in for the Friflo.Engine.ECS library, written from the project's callers.
namespace Friflo.Engine.ECS;

/// <summary>
/// Holds entities and their components. Entity ids start at 1 and are never reused, so a
/// <see cref="RawEntity"/> of a deleted entity never points at a newer one.
/// </summary>
public class EntityStore
{
    private readonly HashSet<int> _alive = new();
    private readonly Dictionary<Type, object> _componentIndexes = new();
    private ComponentPool?[] _pools = new ComponentPool?[32];
    private int _nextId = 1;

    public Entity CreateEntity()
    {
        var id = _nextId++;
        _alive.Add(id);
        return new Entity(this, id);
    }

    /// <summary>The default raw entity gives the null entity; a deleted one gives a null entity.</summary>
    public Entity GetEntityByRawEntity(RawEntity entity)
        => entity.Id == 0 ? default : new Entity(this, entity.Id);

    /// <summary>A query over all entities.</summary>
    public ArchetypeQuery Query() => new(this, [], new QueryFilter());

    public ArchetypeQuery<T1> Query<T1>()
        where T1 : struct, IComponent
        => new(this, new QueryFilter());

    public ArchetypeQuery<T1, T2> Query<T1, T2>()
        where T1 : struct, IComponent where T2 : struct, IComponent
        => new(this, new QueryFilter());

    public ArchetypeQuery<T1, T2, T3> Query<T1, T2, T3>()
        where T1 : struct, IComponent where T2 : struct, IComponent where T3 : struct, IComponent
        => new(this, new QueryFilter());

    public ArchetypeQuery<T1, T2, T3, T4> Query<T1, T2, T3, T4>()
        where T1 : struct, IComponent where T2 : struct, IComponent where T3 : struct, IComponent
        where T4 : struct, IComponent
        => new(this, new QueryFilter());

    public ArchetypeQuery<T1, T2, T3, T4, T5> Query<T1, T2, T3, T4, T5>()
        where T1 : struct, IComponent where T2 : struct, IComponent where T3 : struct, IComponent
        where T4 : struct, IComponent where T5 : struct, IComponent
        => new(this, new QueryFilter());

    public ArchetypeQuery<T1, T2, T3, T4, T5, T6> Query<T1, T2, T3, T4, T5, T6>()
        where T1 : struct, IComponent where T2 : struct, IComponent where T3 : struct, IComponent
        where T4 : struct, IComponent where T5 : struct, IComponent where T6 : struct, IComponent
        => new(this, new QueryFilter());

    /// <summary>Returns the same index object for the same component and value types.</summary>
    public ComponentIndex<TComponent, TValue> ComponentIndex<TComponent, TValue>()
        where TComponent : struct, IComponent
    {
        var key = typeof(ComponentIndex<TComponent, TValue>);
        if (!_componentIndexes.TryGetValue(key, out var index))
        {
            index = new ComponentIndex<TComponent, TValue>(this);
            _componentIndexes.Add(key, index);
        }
        return (ComponentIndex<TComponent, TValue>)index;
    }

    public CommandBuffer GetCommandBuffer() => new(this);

    internal bool IsAlive(int id) => _alive.Contains(id);

    internal void CopyAliveIds(List<int> ids) => ids.AddRange(_alive);

    internal void DeleteEntity(int id)
    {
        if (!_alive.Remove(id))
            return;
        foreach (var pool in _pools)
            pool?.Remove(id);
    }

    internal ComponentPool<T> Pool<T>() where T : struct, IComponent
    {
        var index = ComponentType<T>.Index;
        if (index >= _pools.Length)
            Array.Resize(ref _pools, Math.Max(index + 1, _pools.Length * 2));
        return (ComponentPool<T>)(_pools[index] ??= new ComponentPool<T>());
    }

    internal ComponentPool? PoolOrNull(int typeIndex)
        => typeIndex < _pools.Length ? _pools[typeIndex] : null;

    internal bool HasComponent(int typeIndex, int id) => PoolOrNull(typeIndex)?.Has(id) == true;
}
