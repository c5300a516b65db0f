using Friflo.Engine.ECS;
using BraviLor.Relay.Common.Oblivion.ECS.Components;

namespace OblivionMpCSharpMod.ECS.Entities;

/// <summary>
/// A player's entity, the one holding the player's shared state. Holds only the entity, so every
/// read sees the current components.
/// </summary>
internal readonly struct PlayerEntity(Entity entity)
{
    public Entity Entity { get; } = entity;

    /// <summary>
    /// Throws when the player's entity has no nickname yet.
    /// </summary>
    public NicknameComponent GetNickname() => Entity.GetComponent<NicknameComponent>();
}
