// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.SDK.Client.Relay.State;
using Friflo.Engine.ECS;

namespace BraviLor.SDK.Client.Relay.Mapping.Policies;

internal static class EntityOwnership
{
    /// <summary>An entity without metadata is not networked: it exists on this client only, which owns it.</summary>
    public static bool IsOwned(this ClientOwnershipManager ownership, in Entity entity)
        => !entity.TryGetComponent<MetadataComponent>(out var metadata) || ownership.OwnsEntity(metadata);
}
