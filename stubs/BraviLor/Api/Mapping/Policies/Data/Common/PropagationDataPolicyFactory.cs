// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using BraviLor.Api.Mapping.Tags;

namespace BraviLor.Api.Mapping.Policies.Data.Common;

/// <summary>
/// Decides for components tagged with a fixed direction (IAlwaysPropagates*), whatever the context:
/// data that reaches the ECS world is loaded from the game and may be set through the API; data
/// that reaches the game is synced to it.
/// </summary>
public class PropagationDataPolicyFactory : IMappingDataPolicyFactory
{
    public IMappingDataPolicy<TContext>? TryCreate<TContext>(Type componentType)
        => PropagationTagsOf.IsFixed(componentType)
            ? new Policy<TContext>(PropagationTagsOf.ReachesEcs(componentType), PropagationTagsOf.ReachesGame(componentType))
            : null;

    private sealed class Policy<TContext>(bool toEcs, bool toGame) : IMappingDataPolicy<TContext>
    {
        public bool CanLoadFromGame(in TContext context) => toEcs;
        public bool CanSyncToGame(in TContext context) => toGame;
        public bool CanSetFromApi(in TContext context) => toEcs;
    }
}
