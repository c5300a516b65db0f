// Part of a stand-in for the Friflo.Engine.ECS library, written from the project's callers.
namespace Friflo.Engine.ECS;

/// <summary>
/// A handle to an entity: its store and its id. The default value is the null entity; an entity
/// whose store deleted it is null too.
/// </summary>
public readonly struct Entity : IEquatable<Entity>
{
    private readonly EntityStore? _store;
    private readonly int _id;

    internal Entity(EntityStore store, int id)
    {
        _store = store;
        _id = id;
    }

    public int Id => _id;

    public RawEntity RawEntity => new(_id);

    public EntityStore Store => _store!;

    public bool IsNull => _store is null || !_store.IsAlive(_id);

    public bool HasComponent<T>() where T : struct, IComponent
        => _store is not null && _store.HasComponent(ComponentType<T>.Index, _id);

    /// <summary>Throws when the entity is null or has no component of type T.</summary>
    public ref T GetComponent<T>() where T : struct, IComponent
        => ref AliveStore().Pool<T>().GetRef(_id);

    public bool TryGetComponent<T>(out T component) where T : struct, IComponent
    {
        if (!HasComponent<T>())
        {
            component = default;
            return false;
        }
        component = _store!.Pool<T>().GetRef(_id);
        return true;
    }

    /// <summary>Writes the component, adding it when the entity does not have it yet.</summary>
    public void Set<T>(T component) where T : struct, IComponent
        => AliveStore().Pool<T>().Set(_id, in component);

    /// <inheritdoc cref="Set{T}(T)"/>
    public void Set<T>(ref T component) where T : struct, IComponent
        => AliveStore().Pool<T>().Set(_id, in component);

    /// <summary>Adds the component, or replaces its value when the entity already has one.</summary>
    public void AddComponent<T>(ref T component) where T : struct, IComponent
        => AliveStore().Pool<T>().Set(_id, in component);

    private EntityStore AliveStore()
    {
        if (_store is null)
            throw new InvalidOperationException("The entity is null.");
        if (!_store.IsAlive(_id))
            throw new InvalidOperationException($"Entity id: {_id} was deleted.");
        return _store;
    }

    public bool Equals(Entity other) => ReferenceEquals(_store, other._store) && _id == other._id;

    public override bool Equals(object? obj) => obj is Entity other && Equals(other);

    public override int GetHashCode() => _id;

    public override string ToString() => _store is null ? "null" : $"id: {_id}";

    public static bool operator ==(Entity left, Entity right) => left.Equals(right);

    public static bool operator !=(Entity left, Entity right) => !left.Equals(right);
}
