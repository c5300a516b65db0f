// Part of a stand-in for the BraviLor multiplayer framework, written from the project's callers.
using Friflo.Engine.ECS;
using BraviLor.SDK.Entities;

namespace BraviLor.SDK.Archetypes;

/// <summary>
/// The components a shape or mixin stands on: an entity is of that shape when it carries all of
/// them. Each accessor class keeps one set, so queries, observers and registrations of one mixin
/// all key on the same instance.
/// </summary>
public sealed class ComponentSet
{
    private readonly Type[] _types;
    private readonly Func<Entity, bool>[] _has;

    private ComponentSet(Type[] types, Func<Entity, bool>[] has)
    {
        _types = types;
        _has = has;
    }

    public IReadOnlyList<Type> Types => _types;

    public static ComponentSet Of<T1>() where T1 : struct, IComponent
        => new([typeof(T1)], [e => e.HasComponent<T1>()]);

    public static ComponentSet Of<T1, T2>()
        where T1 : struct, IComponent
        where T2 : struct, IComponent
        => new([typeof(T1), typeof(T2)], [e => e.HasComponent<T1>(), e => e.HasComponent<T2>()]);

    /// <summary>True when the entity is alive and carries every component of the set.</summary>
    public bool IsMatchedBy(Entity entity)
    {
        if (entity.IsNull)
            return false;
        foreach (var has in _has)
        {
            if (!has(entity))
                return false;
        }
        return true;
    }

    public bool IsMatchedBy(EntityHandle handle) => IsMatchedBy(handle.Entity);

    public override string ToString() => string.Join(", ", _types.Select(t => t.Name));
}
