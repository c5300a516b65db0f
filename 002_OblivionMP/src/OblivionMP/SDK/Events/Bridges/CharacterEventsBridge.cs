/*
 * Relays six kinds of character event between the game mod and the network, in both directions.
 * Start registers game-side handlers that turn a pawn key into a Character through
 * TryFindCharacter, turn local form ids into network form ids where the event carries one, and
 * raise the networked event. The Replay methods run at the network stage on clients other than the
 * raiser. They turn the Character back into a pawn and ECS entity through TryFindPawn, resolve
 * forms through TryResolveIncomingFormId, and re-invoke the game event. Each lookup miss is logged
 * and the event is dropped, never queued.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Friflo.Engine.ECS;
using Microsoft.Extensions.Logging;
using OblivionMP.SDK.Archetypes.Mixins;
using OblivionMP.SDK.Common.Archetypes;
using OblivionMpCSharpMod.ECS.Registry;
using OblivionMpCSharpMod.GameEvents;
using OblivionMpCSharpMod.State;
using BraviLor.Api.Mapping.Events;
using BraviLor.Relay.Common.Oblivion.ECS.Values;
using BraviLor.SDK.Attributes;
using BraviLor.SDK.Client.Entities;
using BraviLor.SDK.Events;
using BraviLor.SDK.Services;

namespace OblivionMP.SDK.Events.Bridges;

/// Maps the game mod's character events between their `nint` pawn keys
/// and characters, both ways. An event that misses either half of that
/// mapping is dropped.
[Service]
internal sealed class CharacterEventsBridge(
    IMappedEventManager eventManager,
    INetworkedEvents events,
    IEntities entities,
    OblivionMpPawnState pawnState,
    DynamicFormRegistry dynamicFormRegistry,
    ILogger logger) : IStartedService
{
    IMappedEventManager _eventManager = eventManager;
    INetworkedEvents _events = events;
    IEntities _entities = entities;
    OblivionMpPawnState _pawnState = pawnState;
    DynamicFormRegistry _dynamicFormRegistry = dynamicFormRegistry;
    private readonly ILogger _logger = logger;

    private readonly ServiceSwitch _switch = new();

    public bool Enabled => _switch.On;

    ServiceSwitch IService.Switch => _switch;

    void IService.Switched(bool enabled)
    { }

    private bool _started;

    /// <summary>
    /// Repeated Start calls are ignored, so each game event gets one handler from this instance.
    /// </summary>
    void IStartedService.Start()
    {
        if (_started)
            return;

        _started = true;

        Start();
    }

    private void Start()
    {
        // Each handler receives the bridge as state, so none of the six lambdas captures anything.
        _eventManager.RegisterEcsEventHandler<DockEvent, CharacterEventsBridge>(
            (ev, self) => self.RaiseDock(ev),
            this
        );
        _eventManager.RegisterEcsEventHandler<UndockEvent, CharacterEventsBridge>(
            (ev, self) => self.RaiseUndock(ev),
            this
        );
        _eventManager.RegisterEcsEventHandler<PlayerConsumeEvent, CharacterEventsBridge>(
            (ev, self) => self.RaisePlayerConsume(ev),
            this
        );
        _eventManager.RegisterEcsEventHandler<SpellCastEvent, CharacterEventsBridge>(
            (ev, self) => self.RaiseSpellCast(ev),
            this
        );
        _eventManager.RegisterEcsEventHandler<SpellReleaseCastEvent, CharacterEventsBridge>(
            (ev, self) => self.RaiseSpellReleaseCast(ev),
            this
        );
        _eventManager.RegisterEcsEventHandler<ShieldBashHitEvent, CharacterEventsBridge>(
            (ev, self) => self.RaiseShieldBash(ev),
            this
        );
    }

    private void RaiseDock(DockEvent ev)
    {
        if (!TryFindCharacter(ev.DockingActor, "docking character", out Character character))
            return;

        // The target must be both a mapped actor and Furniture. Either miss is logged once with
        // the raw target key, and the event is dropped.
        if (
            !_entities.TryLookup(ev.DockTarget, out MappedActor target)
            || !target.TryAs(out Furniture furniture)
        )
        {
            _logger.LogWarning(
                "Dock of {Actor} dropped: target {Target} is no furniture here",
                ev.DockingActor,
                ev.DockTarget
            );
            return;
        }

        _events.Raise(new OblivionMP.SDK.Common.Events.DockEvent
        {
            Character = character,
            Furniture = furniture,
            SitSleepState = ev.SitSleepState,
            MarkerNumber = ev.MarkerNumber,
            MarkerIndex = ev.MarkerIndex,
            HorseEntryPoint = ev.HorseEntryPoint
        });
    }

    /// Re-fires the dock in the game here; furniture without a game
    /// reference here is dropped.
    [EventHandler(Stage.Network, SkipOnRaisingClient = true)]
    public void ReplayDock(in OblivionMP.SDK.Common.Events.DockEvent ev)
    {
        // The raw pawn builds the game event, and the entity is what InvokeInGameIfApplicable
        // receives, so both must resolve before anything else is checked.
        if (!TryFindPawn(ev.Character, "docking character", out nint pawn, out Entity entity))
            return;

        // A default pawn means the furniture entity exists but has no game reference on this
        // client.
        if (
            !ev.Furniture.TryAs(out MappedActor target)
            || target.Pawn == default
        )
        {
            _logger.LogError(
                "Dock of {Pawn} dropped: the furniture has no game reference here",
                pawn
            );
            return;
        }

        // The constructor takes marker number and marker index before the sit/sleep state, which
        // differs from the networked event's field order.
        DockEvent game = new(pawn, target.Pawn, ev.MarkerNumber, ev.MarkerIndex, ev.SitSleepState, ev.HorseEntryPoint);
        _eventManager.InvokeInGameIfApplicable(ref game, entity);
    }

    private void RaiseUndock(UndockEvent ev)
    {
        // Undock carries only the character, so a missing character is the only way it drops.
        if (TryFindCharacter(ev.DockingActor, "undocking character", out Character character))
            _events.Raise(new OblivionMP.SDK.Common.Events.UndockEvent
            {
                Character = character
            });
    }

    [EventHandler(Stage.Network, SkipOnRaisingClient = true)]
    public void ReplayUndock(in OblivionMP.SDK.Common.Events.UndockEvent ev)
    {
        if (TryFindPawn(ev.Character, "undocking character", out nint pawn, out Entity entity))
        {
            UndockEvent game = new(pawn);
            _eventManager.InvokeInGameIfApplicable(ref game, entity);
        }
    }

    private void RaisePlayerConsume(PlayerConsumeEvent ev)
    {
        if (!TryFindCharacter(ev.Actor, "consuming character", out Character character))
            return;

        // The local form id is sent as the registry's network form id. A form id with no
        // registered form entity drops the consume after an error log.
        if (!TryPrepareOutgoingFormId(ev.FormId, out var networkFormId, "consume"))
            return;

        _events.Raise(new OblivionMP.SDK.Common.Events.PlayerConsumeEvent
        {
            Character = character,
            Item = networkFormId,
            Kind = ev.Kind
        });
    }

    /// Re-fires the consume in the game here; a form with no local
    /// counterpart is dropped.
    [EventHandler(Stage.Network, SkipOnRaisingClient = true)]
    public void ReplayPlayerConsume(in OblivionMP.SDK.Common.Events.PlayerConsumeEvent ev)
    {
        if (!TryFindPawn(ev.Character, "consuming character", out nint pawn, out Entity entity))
            return;

        // Materialized is the only result that lets the consume reach the game here.
        if (!TryResolveIncomingFormId(ev.Item, out uint formId, "consume"))
            return;

        PlayerConsumeEvent game = new(pawn, formId, ev.Kind);
        _eventManager.InvokeInGameIfApplicable(ref game, entity);
    }

    private void RaiseSpellCast(SpellCastEvent ev)
    {
        if (!TryFindCharacter(ev.Caster, "spell caster", out Character character))
            return;

        // This is the same translation as for the consume: the spell travels as a network form id,
        // not as the local id.
        if (!TryPrepareOutgoingFormId(ev.MagicFormId, out var spell, "spell cast"))
            return;

        _events.Raise(new OblivionMP.SDK.Common.Events.SpellCastEvent
        {
            Caster = character,
            Spell = spell
        });
    }

    /// Re-fires the cast locally so the spell runs on every client, not
    /// only on the one that initiated it; a form with no local twin
    /// drops, as the game cannot cast what does not exist here.
    [EventHandler(Stage.Network, SkipOnRaisingClient = true)]
    public void ReplaySpellCast(in OblivionMP.SDK.Common.Events.SpellCastEvent ev)
    {
        if (!TryFindPawn(ev.Caster, "spell caster", out nint caster, out Entity entity))
            return;

        // Any lookup result other than Materialized ends the replay here.
        if (!TryResolveIncomingFormId(ev.Spell, out uint formId, "spell cast"))
            return;

        SpellCastEvent game = new(caster, formId);
        _eventManager.InvokeInGameIfApplicable(ref game, entity);
    }

    private void RaiseSpellReleaseCast(SpellReleaseCastEvent ev)
    {
        if (!TryFindCharacter(ev.Caster, "spell release caster", out Character character))
            return;

        _events.Raise(new OblivionMP.SDK.Common.Events.SpellReleaseCastEvent
        {
            Caster = character,
            IsStaff = ev.IsStaff != 0,
            AimDirection = ev.AimDirection,
            CastIndex = ev.CastIndex
        });
    }

    /// Re-fires the release on every other client; dropped if the caster
    /// has no local game actor.
    [EventHandler(Stage.Network, SkipOnRaisingClient = true)]
    public void ReplaySpellReleaseCast(in OblivionMP.SDK.Common.Events.SpellReleaseCastEvent ev)
    {
        if (!TryFindPawn(ev.Caster, "spell release caster", out nint caster, out Entity entity))
            return;

        // Turns the flag back into the 0 or 1 byte that the game event takes.
        SpellReleaseCastEvent game = new(caster, ev.IsStaff ? (byte)1 : (byte)0, ev.AimDirection, ev.CastIndex);
        _eventManager.InvokeInGameIfApplicable(ref game, entity);
    }

    private void RaiseShieldBash(ShieldBashHitEvent ev)
    {
        // Both sides must be characters. Because of short-circuiting, a missing attacker skips the
        // struck lookup, so only one warning is logged.
        if (!TryFindCharacter(ev.Attacker, "bashing character", out Character attacker)
            || !TryFindCharacter(ev.Struck, "bashed character", out Character struck))
            return;

        _events.Raise(new OblivionMP.SDK.Common.Events.ShieldBashEvent
        {
            Attacker = attacker,
            Struck = struck,
            ActionIndex = ev.ActionIndex
        });
    }

    /// Re-fires the bash in the game here; dropped if the bashed
    /// character has no game actor here.
    [EventHandler(Stage.Network, SkipOnRaisingClient = true)]
    public void ReplayShieldBash(in OblivionMP.SDK.Common.Events.ShieldBashEvent ev)
    {
        if (!TryFindPawn(ev.Attacker, "bashing character", out nint attacker, out Entity entity))
            return;

        // The struck side needs only a game pawn, because only the attacker's entity is passed to
        // InvokeInGameIfApplicable.
        if (
            !ev.Struck.TryAs(out MappedActor struck)
            || struck.Pawn == default
        )
        {
            _logger.LogError(
                "Shield bash of {Pawn} dropped: the bashed character has no game actor here",
                attacker
            );
            return;
        }

        ShieldBashHitEvent game = new(attacker, struck.Pawn, ev.ActionIndex);
        _eventManager.InvokeInGameIfApplicable(ref game, entity);
    }

    /// <summary>
    /// Succeeds only when the pawn key maps to a MappedActor that is also a Character; on failure
    /// it logs a warning and leaves the out value default.
    /// </summary>
    private bool TryFindCharacter(nint pawn, string what, out Character character)
    {
        if (_entities.TryLookup(pawn, out MappedActor actor) && actor.TryAs(out character))
            return true;

        _logger.LogWarning("{What} {Pawn} has no character here, the event is dropped", what, pawn);
        character = default;
        return false;
    }

    private bool TryFindPawn(Character character, string what, out nint pawn, out Entity entity)
    {
        // A character that is not a MappedActor and one whose Pawn is default both end up here as
        // default.
        pawn = character.TryAs(out MappedActor actor) ? actor.Pawn : default;

        if (pawn == default)
        {
            _logger.LogError("No game actor for {What} {Character}", what, character);
            entity = default;
            return false;
        }

        // The pawn state returns a nullable entity. A pawn it has not recorded fails even though
        // the actor itself has a pawn.
        var entityByPawn = _pawnState.GetEntityByPawn(pawn);

        if (entityByPawn.HasValue)
            entity = entityByPawn.Value;
        else
        {
            _logger.LogError("No entity for {What} pawn {Pawn}", what, pawn);
            entity = default;
            return false;
        }

        return true;
    }

    private bool TryPrepareOutgoingFormId(
        uint formId,
        out NetworkFormId networkFormId,
        string what
    )
    {
        // Only the registry's local-to-network mapping is consulted. The {FormId:X8} placeholder
        // prints the id as eight hex digits in the log.
        if (_dynamicFormRegistry.TryGetFormNetId(formId, out networkFormId))
            return true;

        _logger.LogError(
            "No form entity for dynamic form {FormId:X8}, dropping {What}",
            formId,
            what
        );
        return false;
    }

    private bool TryResolveIncomingFormId(
        NetworkFormId networkFormId,
        out uint formId,
        string what
    )
    {
        // Materializing means the form is still being created here; the event is dropped rather than
        // queued, so it is lost even once the form appears.
        DynamicFormLookupResult lookup = _dynamicFormRegistry.TryGetLocalFormId(networkFormId, out formId);

        // Only Materialized yields a usable formId. The default arm throws for any result value
        // not listed here instead of dropping the event.
        switch (lookup)
        {
            case DynamicFormLookupResult.Materialized:
                return true;
            case DynamicFormLookupResult.Materializing:
                _logger.LogWarning(
                    "Dynamic form {NetworkFormId} is still being materialized here, dropping {What}",
                    networkFormId,
                    what
                );
                return false;
            case DynamicFormLookupResult.FormEntityNotFound:
                _logger.LogError(
                    "No form entity {NetworkFormId} here, dropping {What}",
                    networkFormId,
                    what
                );
                return false;
            default:
                throw new ArgumentOutOfRangeException(nameof(lookup), lookup, "Unhandled dynamic form lookup result");
        }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal static class Registration
    {
        private static bool _registered;

        [ModuleInitializer]
        public static void Register()
        {
            // Guards against holding the service more than once if the initializer runs again.
            if (_registered)
                return;

            _registered = true;

            ServiceRegistry.Hold<CharacterEventsBridge>();
        }
    }
}
