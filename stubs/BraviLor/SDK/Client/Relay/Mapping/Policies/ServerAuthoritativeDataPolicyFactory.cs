// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using BraviLor.Api.Mapping.Policies.Data;
using BraviLor.Api.Mapping.Tags;

namespace BraviLor.SDK.Client.Relay.Mapping.Policies;

/// <summary>
/// Decides for data tied to no entity and carrying no fixed direction: no client owns it, the
/// server does, so it is only ever synced to the game.
/// </summary>
public class ServerAuthoritativeDataPolicyFactory : IMappingDataPolicyFactory
{
    public IMappingDataPolicy<TContext>? TryCreate<TContext>(Type componentType)
        => typeof(TContext) == typeof(EmptyContext) && !PropagationTagsOf.IsFixed(componentType)
            ? (IMappingDataPolicy<TContext>)(object)new Policy()
            : null;

    private sealed class Policy : IMappingDataPolicy<EmptyContext>
    {
        public bool CanLoadFromGame(in EmptyContext context) => false;
        public bool CanSyncToGame(in EmptyContext context) => true;
        public bool CanSetFromApi(in EmptyContext context) => false;
    }
}
