using Friflo.Engine.ECS;
using BraviLor.Api.Multiplayer.ECS.Components;

namespace OblivionMpCSharpMod.ECS.Entities;

/// <summary>
/// An area's entity seen through its scope. Holds only the entity, so every read sees the current
/// component, e.g. a master client that moved on.
/// </summary>
internal readonly struct AreaEntity(Entity entity)
{
    public Entity Entity { get; } = entity;

    public AreaScopeComponent Scope => Entity.GetComponent<AreaScopeComponent>();
}
