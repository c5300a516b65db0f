// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
namespace BraviLor.Api.Mapping.Events;

/// <summary>
/// Game events between the game and the ECS world. Whether an event goes each way is up to its
/// mapping policy, decided with the event's context: the entity it concerns, or
/// <see cref="Tags.EmptyContext"/>.
/// </summary>
public interface IMappedEventManager
{
    /// <summary>Called for each TEvent the game raises that its policy lets reach the ECS world.</summary>
    void RegisterEcsEventHandler<TEvent>(Action<TEvent> handler) where TEvent : unmanaged;

    /// <summary>As above, with a state passed back to the handler so it can be a static lambda.</summary>
    void RegisterEcsEventHandler<TEvent, TState>(Action<TEvent, TState> handler, TState state) where TEvent : unmanaged;

    /// <summary>Raises the event in the game when its policy lets it reach the game for <paramref name="context"/>.</summary>
    void InvokeInGameIfApplicable<TEvent, TContext>(ref TEvent @event, TContext context) where TEvent : unmanaged;

    /// <summary>The same for an event that concerns no entity.</summary>
    void InvokeInGameIfApplicable<TEvent>(TEvent @event) where TEvent : unmanaged;
}
