/*
 * Listens for the game's horse mount-request and dismount events, resolves the rider pawn to a
 * Character and the horse pawn to an Npc through the entity lookup, and raises the networked
 * counterparts. An event whose rider or horse can't be resolved is logged and dropped. When a
 * networked mount request is rejected, the rejected-stage handler logs who refused it and raises a
 * HorseMountRefusedEvent back into the game for the rider's pawn. The game handlers are registered
 * once on start, and a module initializer holds the service in the registry.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Microsoft.Extensions.Logging;
using OblivionMpCSharpMod.GameEvents;
using OblivionMP.SDK.Archetypes.Mixins;
using OblivionMP.SDK.Common.Archetypes;
using BraviLor.Api.Mapping.Events;
using BraviLor.Api.Mapping.Tags;
using BraviLor.SDK.Attributes;
using BraviLor.SDK.Client.Entities;
using BraviLor.SDK.Events;
using BraviLor.SDK.Services;

namespace OblivionMP.SDK.Events.Bridges;

// Translates the game's horse events into the networked ones and hands a refused mount back to the game.

[Service]
internal sealed partial class HorseEventsBridge(
    IMappedEventManager eventManager,
    INetworkedEvents events,
    IEntities entities,
    ILogger logger) : IStartedService
{
    private readonly ServiceSwitch _switch = new();

    public bool Enabled => _switch.On;

    ServiceSwitch IService.Switch => _switch;

    void IService.Switched(bool enabled)
    { }

    private bool _started;

    void IStartedService.Start()
    {
        // Start may be called more than once; without this guard the game events below would be
        // registered twice and every one raised twice.
        if (_started)
            return;

        _started = true;

        Start();
    }

    private void Start()
    {
        eventManager.RegisterEcsEventHandler<HorseMountRequestedEvent, HorseEventsBridge>(
            static (ev, self) => self.RaiseMountRequested(ev), this);
        eventManager.RegisterEcsEventHandler<HorseDismountedEvent, HorseEventsBridge>(
            static (ev, self) => self.RaiseDismounted(ev), this);
    }

    private void RaiseMountRequested(HorseMountRequestedEvent ev)
    {
        // The rider is looked up first, and because && short-circuits, a missing rider logs only
        // its own error and the horse is never looked up.
        if (TryFindRider(ev.Rider, "mounting character", out var rider) &&
            TryFindHorse(ev.Horse, "mounted horse", out var horse))
        {
            events.Raise(new OblivionMP.SDK.Common.Events.HorseMountRequestedEvent { Rider = rider, Horse = horse });
        }
    }

    /// <summary>
    /// Runs at the rejected stage for a mount request that was refused, with the refusing party in the
    /// context.
    /// </summary>
    [EventHandler(Stage.Rejected)]
    public void OnMountRefused(in OblivionMP.SDK.Common.Events.HorseMountRequestedEvent ev,
        OblivionMP.SDK.Common.Events.HorseMountReject reason, EventContext ctx)
    {
        // Log who refused the mount and why, then let the game know about the refusal.

        logger.LogInformation("{Mod} refused {Rider} the saddle of horse {RefId:X}: {Reason}", ctx.CancelledBy,
            ev.Rider, ev.Horse.RefId, reason);

        // The refusal goes back to the game only when the rider is a mapped actor with a non-zero
        // pawn; otherwise the log line is all that happens.
        if (ev.Rider.TryAs(out MappedActor actor) && actor.Pawn != IntPtr.Zero)
        {
            var refused = new HorseMountRefusedEvent(actor.Pawn);
            eventManager.InvokeInGameIfApplicable(ref refused, default(EmptyContext));
        }
    }

    private void RaiseDismounted(HorseDismountedEvent ev)
    {
        if (TryFindRider(ev.Rider, "dismounting character", out var rider) &&
            TryFindHorse(ev.Horse, "left horse", out var horse))
        {
            events.Raise(new OblivionMP.SDK.Common.Events.HorseDismountedEvent { Rider = rider, Horse = horse });
        }
    }

    /// <summary>
    /// Both handlers use this method, and "what" only labels the error line, e.g. "mounting
    /// character". On failure rider is set to default, so callers must check the return value
    /// before using it.
    /// </summary>
    private bool TryFindRider(IntPtr pawn, string what, out Character rider)
    {
        if (entities.TryLookup(pawn, out MappedActor actor) && actor.TryAs(out rider))
        {
            return true;
        }

        logger.LogError("{What} {Pawn} has no character here, the event is dropped", what, pawn);
        rider = default;
        return false;
    }

    /// <summary>
    /// Works like TryFindRider, except the horse must resolve to an Npc rather than a Character.
    /// </summary>
    private bool TryFindHorse(IntPtr pawn, string what, out Npc horse)
    {
        if (entities.TryLookup(pawn, out MappedActor actor) && actor.TryAs(out horse))
        {
            return true;
        }

        logger.LogError("{What} {Pawn} has no npc entity here, the event is dropped", what, pawn);
        horse = default;
        return false;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal static class Registration
    {
        private static bool _registered;

        [ModuleInitializer]
        public static void Register()
        {
            if (_registered)
                return;

            _registered = true;

            // The _registered flag makes a repeated Register call do nothing, so the service is
            // held only once.
            ServiceRegistry.Hold<HorseEventsBridge>();
        }
    }
}
