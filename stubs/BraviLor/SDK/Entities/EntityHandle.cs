// Part of a stand-in for the BraviLor multiplayer framework, written from the project's callers.
using Friflo.Engine.ECS;

namespace BraviLor.SDK.Entities;

/// <summary>
/// The one field of every shape and mixin: the entity the view reads and writes. It holds no copy
/// of any component, so every read sees the entity's current value.
/// </summary>
public readonly struct EntityHandle : IEquatable<EntityHandle>
{
    private readonly Entity _entity;

    public EntityHandle(Entity entity)
    {
        _entity = entity;
    }

    public Entity Entity => _entity;

    /// <summary>
    /// The handle behind any shape, without boxing it: a shape passed by reference is read in place.
    /// </summary>
    public static EntityHandle Of<TShape>(ref readonly TShape shape) where TShape : struct, IEntityShape
        => shape.Handle;

    /// <summary>The entity with id <paramref name="entity"/> in this handle's world.</summary>
    public EntityHandle At(RawEntity entity) => new(_entity.Store.GetEntityByRawEntity(entity));

    public bool HasComponent<T>() where T : struct, IComponent => _entity.HasComponent<T>();

    /// <summary>Throws when the entity is gone or lacks the component; writes land on the entity.</summary>
    public ref T GetComponent<T>() where T : struct, IComponent => ref _entity.GetComponent<T>();

    public bool TryGetComponent<T>(out T component) where T : struct, IComponent
        => _entity.TryGetComponent(out component);

    public bool Equals(EntityHandle other) => _entity == other._entity;

    public override bool Equals(object? obj) => obj is EntityHandle other && Equals(other);

    public override int GetHashCode() => _entity.GetHashCode();

    public override string ToString() => _entity.ToString();

    public static bool operator ==(EntityHandle left, EntityHandle right) => left.Equals(right);

    public static bool operator !=(EntityHandle left, EntityHandle right) => !left.Equals(right);
}
