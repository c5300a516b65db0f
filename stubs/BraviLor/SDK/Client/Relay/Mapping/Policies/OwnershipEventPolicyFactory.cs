// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using BraviLor.Api.Mapping.Policies.Event;
using BraviLor.Api.Mapping.Tags;
using BraviLor.SDK.Client.Relay.State;
using Friflo.Engine.ECS;

namespace BraviLor.SDK.Client.Relay.Mapping.Policies;

/// <summary>
/// Decides for <see cref="IOwnershipBased"/> events about an entity: what the owner's game raised
/// reaches the ECS world (to be sent to the others), and what the ECS side replays for an entity
/// owned elsewhere reaches the game. The owner's game already did it, so it is not replayed there,
/// and a copy's echo is not sent back.
/// </summary>
public class OwnershipEventPolicyFactory(ClientOwnershipManager ownership) : IMappingEventPolicyFactory
{
    public IMappingEventPolicy<TContext>? TryCreate<TContext>(Type eventType)
        => typeof(TContext) == typeof(Entity) && typeof(IOwnershipBased).IsAssignableFrom(eventType)
            ? (IMappingEventPolicy<TContext>)(object)new Policy(ownership)
            : null;

    private sealed class Policy(ClientOwnershipManager ownership) : IMappingEventPolicy<Entity>
    {
        public bool ReachesEcs(in Entity context) => ownership.IsOwned(context);
        public bool ReachesGame(in Entity context) => !ownership.IsOwned(context);
    }
}
