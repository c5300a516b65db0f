// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using BraviLor.Api.Mapping.Policies.Data;
using BraviLor.Api.Mapping.Tags;
using BraviLor.SDK.Client.Relay.State;
using Friflo.Engine.ECS;

namespace BraviLor.SDK.Client.Relay.Mapping.Policies;

/// <summary>
/// Decides for components of an entity that carry no fixed direction: the owner's game is the
/// source, so an owned entity's data is loaded from the game and may be set through the API, and
/// everyone else's is synced to the game.
/// </summary>
public class OwnershipDataPolicyFactory(ClientOwnershipManager ownership) : IMappingDataPolicyFactory
{
    public IMappingDataPolicy<TContext>? TryCreate<TContext>(Type componentType)
        => typeof(TContext) == typeof(Entity) && !PropagationTagsOf.IsFixed(componentType)
            ? (IMappingDataPolicy<TContext>)(object)new Policy(ownership)
            : null;

    private sealed class Policy(ClientOwnershipManager ownership) : IMappingDataPolicy<Entity>
    {
        public bool CanLoadFromGame(in Entity context) => ownership.IsOwned(context);
        public bool CanSyncToGame(in Entity context) => !ownership.IsOwned(context);
        public bool CanSetFromApi(in Entity context) => ownership.IsOwned(context);
    }
}
