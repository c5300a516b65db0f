// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
namespace BraviLor.Api.Mapping.Policies.Event;

/// <summary>Where a mapped game event is delivered, for one context (the entity it concerns, or none).</summary>
public interface IMappingEventPolicy<TContext>
{
    /// <summary>An event the game raised reaches the ECS world's handlers.</summary>
    bool ReachesEcs(in TContext context);

    /// <summary>An event the ECS side invokes reaches the game.</summary>
    bool ReachesGame(in TContext context);
}

/// <summary>Makes the event policy of the event types it decides for.</summary>
public interface IMappingEventPolicyFactory
{
    /// <summary>The policy of <paramref name="eventType"/> under TContext, or null when this factory does not decide for it.</summary>
    IMappingEventPolicy<TContext>? TryCreate<TContext>(Type eventType);
}
