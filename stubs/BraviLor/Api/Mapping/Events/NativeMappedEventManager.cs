// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using BraviLor.Api.Async;
using BraviLor.Api.ECS.Registry;
using BraviLor.Api.ECS.Worlds;
using BraviLor.Api.Mapping.Tags;
using BraviLor.Native.Logging;
using Friflo.Engine.ECS;
using Microsoft.Extensions.Logging;

namespace BraviLor.Api.Mapping.Events;

/// <summary>
/// The game's side of <see cref="IMappedEventManager"/>. Both ways an event is passed as its index
/// in the <see cref="INativeComponentRegistry"/> and a pointer to it. Events the game raises are
/// copied and handed to the ECS handlers on the <see cref="Scheduler"/>, so handlers run in the
/// world's update rather than inside the game's call.
/// </summary>
public unsafe class NativeMappedEventManager : IMappedEventManager
{
    /// <summary>Handed to the game by value; the functions take <see cref="ManagedTarget"/> as their first argument.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ManagedBinding
    {
        public nint ManagedTarget;

        /// <summary>(target, event index, event, entity the event concerns or the default for none): the game raised an event.</summary>
        public delegate* unmanaged[Cdecl]<nint, int, void*, RawEntity, void> RaiseFromGame;

        /// <summary>(target, sink): the game hands over the function that raises an event (index, event) in the game.</summary>
        public delegate* unmanaged[Cdecl]<nint, delegate* unmanaged[Cdecl]<int, void*, void>, void> SetInvokeInGame;
    }

    private delegate void Raiser(void* @event, RawEntity context);

    private static readonly MethodInfo _raiseTyped =
        typeof(NativeMappedEventManager).GetMethod(nameof(RaiseTyped), BindingFlags.NonPublic | BindingFlags.Instance)!;

    private readonly Scheduler _scheduler;
    private readonly MappingPolicyDirectory _policies;
    private readonly Store _world;
    private readonly IReadOnlyList<Type> _eventTypes;
    private readonly Dictionary<Type, int> _indexByType = [];
    private readonly Lock _lock = new();
    private readonly Dictionary<Type, Delegate> _handlers = [];
    private readonly Dictionary<int, Raiser> _raisers = [];
    private delegate* unmanaged[Cdecl]<int, void*, void> _invokeInGame;

    /// <summary>The directory must be a <see cref="MappingPolicyDirectory"/>: events are looked up whether or not they are declared with a context.</summary>
    public NativeMappedEventManager(Scheduler scheduler, IMappingPolicyDirectory policies, INativeComponentRegistry components, Store world)
    {
        _scheduler = scheduler;
        _policies = (MappingPolicyDirectory)policies;
        _world = world;
        _eventTypes = components.GetComponentTypes();
        for (var i = 0; i < _eventTypes.Count; i++)
            _indexByType[_eventTypes[i]] = i;
    }

    /// <summary>The handle keeps this manager reachable while the game holds the pointer; each call allocates a new one.</summary>
    public ManagedBinding GetManagedBinding() => new()
    {
        ManagedTarget = GCHandle.ToIntPtr(GCHandle.Alloc(this)),
        RaiseFromGame = &RaiseFromGameNative,
        SetInvokeInGame = &SetInvokeInGameNative,
    };

    public void RegisterEcsEventHandler<TEvent>(Action<TEvent> handler) where TEvent : unmanaged
    {
        lock (_lock)
        {
            _handlers[typeof(TEvent)] = _handlers.TryGetValue(typeof(TEvent), out var existing)
                ? Delegate.Combine(existing, handler)
                : handler;
        }
    }

    public void RegisterEcsEventHandler<TEvent, TState>(Action<TEvent, TState> handler, TState state) where TEvent : unmanaged
        => RegisterEcsEventHandler<TEvent>(@event => handler(@event, state));

    public void InvokeInGameIfApplicable<TEvent>(TEvent @event) where TEvent : unmanaged
        => InvokeInGameIfApplicable(ref @event, default(EmptyContext));

    public void InvokeInGameIfApplicable<TEvent, TContext>(ref TEvent @event, TContext context) where TEvent : unmanaged
    {
        if (!_policies.EventPolicy<TContext>(typeof(TEvent)).ReachesGame(context))
            return;

        if (!_indexByType.TryGetValue(typeof(TEvent), out var index))
            throw new InvalidOperationException($"{typeof(TEvent).FullName} is not registered with the native component registry.");
        var invokeInGame = _invokeInGame;
        if (invokeInGame == null)
            throw new InvalidOperationException("The game has not handed over the function that raises events in it.");

        fixed (TEvent* pointer = &@event)
        {
            invokeInGame(index, pointer);
        }
    }

    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
    private static void SetInvokeInGameNative(nint target, delegate* unmanaged[Cdecl]<int, void*, void> invokeInGame)
    {
        try
        {
            ((NativeMappedEventManager)GCHandle.FromIntPtr(target).Target!)._invokeInGame = invokeInGame;
        }
        catch (Exception e)
        {
            NativeLogging.Logger.LogError(e, "Taking the game's event function failed");
        }
    }

    /// <summary>Exceptions must not reach the game, so a failed raise is logged and the event dropped.</summary>
    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
    private static void RaiseFromGameNative(nint target, int eventIndex, void* @event, RawEntity context)
    {
        try
        {
            ((NativeMappedEventManager)GCHandle.FromIntPtr(target).Target!).RaiserFor(eventIndex)(@event, context);
        }
        catch (Exception e)
        {
            NativeLogging.Logger.LogError(e, "Game event {Index} could not be raised", eventIndex);
        }
    }

    private Raiser RaiserFor(int eventIndex)
    {
        lock (_lock)
        {
            if (!_raisers.TryGetValue(eventIndex, out var raiser))
            {
                raiser = _raiseTyped.MakeGenericMethod(_eventTypes[eventIndex]).CreateDelegate<Raiser>(this);
                _raisers.Add(eventIndex, raiser);
            }
            return raiser;
        }
    }

    /// <summary>The event is copied now, while the game's pointer is valid, and its policy asked with the entity as it is now.</summary>
    private void RaiseTyped<TEvent>(void* pointer, RawEntity context) where TEvent : unmanaged
    {
        var reachesEcs = context == default
            ? _policies.EventPolicy<EmptyContext>(typeof(TEvent)).ReachesEcs(default)
            : _policies.EventPolicy<Entity>(typeof(TEvent)).ReachesEcs(_world.GetEntityByRawEntity(context));
        if (!reachesEcs)
            return;

        var @event = *(TEvent*)pointer;
        _scheduler.Schedule(static (_, self, e) => self.Dispatch(e), this, @event);
    }

    private void Dispatch<TEvent>(TEvent @event) where TEvent : unmanaged
    {
        Delegate? handlers;
        lock (_lock)
        {
            _handlers.TryGetValue(typeof(TEvent), out handlers);
        }
        ((Action<TEvent>?)handlers)?.Invoke(@event);
    }
}
