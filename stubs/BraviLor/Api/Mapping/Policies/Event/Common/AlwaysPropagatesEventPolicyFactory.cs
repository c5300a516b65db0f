// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using BraviLor.Api.Mapping.Tags;

namespace BraviLor.Api.Mapping.Policies.Event.Common;

/// <summary>
/// Decides for events tagged with a fixed direction, whatever the context: IAlwaysPropagates reaches
/// both sides, IAlwaysPropagatesToEcsOnly only the ECS world, IAlwaysPropagatesToGameOnly only the game.
/// </summary>
public class AlwaysPropagatesEventPolicyFactory : IMappingEventPolicyFactory
{
    public IMappingEventPolicy<TContext>? TryCreate<TContext>(Type eventType)
        => PropagationTagsOf.IsFixed(eventType)
            ? new Policy<TContext>(PropagationTagsOf.ReachesEcs(eventType), PropagationTagsOf.ReachesGame(eventType))
            : null;

    private sealed class Policy<TContext>(bool toEcs, bool toGame) : IMappingEventPolicy<TContext>
    {
        public bool ReachesEcs(in TContext context) => toEcs;
        public bool ReachesGame(in TContext context) => toGame;
    }
}
