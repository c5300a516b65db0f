/*
 * Relays script events both ways. ScriptEventDetectedEvent values from the game are caught once
 * the service starts. Each is checked in turn for a current area, a server ref id with a
 * non-dynamic form, and a character here for its instigator, and is then raised as one of seven
 * networked events keyed by server ref ids. Networked events from other clients are turned back,
 * before apply, into a ScriptEventReceivedEvent with local ref ids and handed to the game. After
 * apply, events that a mod cancelled are only logged. Registration holds the service at module
 * load, and Start guards against running twice.
 */
using BraviLor.Api.Idents;
using BraviLor.Api.Mapping.Events;
using BraviLor.Api.Mapping.Tags;
using BraviLor.SDK.Attributes;
using BraviLor.SDK.Client.Entities;
using BraviLor.SDK.Client.Relay.State;
using BraviLor.SDK.Events;
using BraviLor.SDK.Services;
using OblivionMP.SDK.Common.Archetypes;
using OblivionMP.SDK.Common.Events;
using OblivionMpCSharpMod.ECS.Components;
using OblivionMpCSharpMod.ECS.Values;
using OblivionMpCSharpMod.GameEvents;
using BraviLor.Relay.Common.Oblivion;
using BraviLor.Relay.Common.Oblivion.Rpc;
using Microsoft.Extensions.Logging;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using OblivionMP.SDK.Archetypes.Mixins;

namespace OblivionMP.SDK.Events.Bridges;

/// <summary>
/// Both ways between the networked script events and the <c>ScriptEventDetectedEvent</c>
/// / <c>ScriptEventReceivedEvent</c> pair.
/// </summary>
[Service]
internal sealed class ScriptEventsBridge(
    IMappedEventManager eventManager,
    INetworkedEvents events,
    IEntities entities,
    RefIdLookup refIds,
    ClientState clientState,
    ILogger logger) : IService, IStartedService
{
    /// <summary>
    /// The bridge is passed as state, so the lambda stays static and captures nothing.
    /// </summary>
    private void Start()
    {
        eventManager.RegisterEcsEventHandler<ScriptEventDetectedEvent, ScriptEventsBridge>(
            static (ev, self) => self.Raise(ev), this);
    }

    /// <summary>
    /// The three gates run in order, and each one logs and returns without raising anything; the
    /// kind is switched on only after all of them pass.
    /// </summary>
    private void Raise(ScriptEventDetectedEvent detected)
    {
        if (clientState.CurrentAreaId is not { } area)
        {
            // A script cannot name a character before one is here, and every character's event
            // names its own area, so this is a defect of ours rather than the server's.
            logger.LogWarning("Script event {Kind} on {RefId:X8} outside an area, not announced",
                detected.Kind, detected.RefId);
            return;
        }

        // Both conditions must hold: a ref that maps to a server id is still stopped here if its
        // FormId is dynamic.
        if (!refIds.TryGetServerRefId(detected.RefId, out var serverRefId)
            || DynamicFormId.IsDynamic(detected.FormId))
        {
            // Held by no one's count, or naming a form only this client has: the server cannot
            // route or validate it, and would have nothing to hand anyone.
            logger.LogInformation(
                "Script event {Kind} on {RefId:X8} by {InstigatorRefId:X8} names a form only this client has, not announced",
                detected.Kind, detected.RefId, detected.InstigatorRefId);
            return;
        }

        // TryFindCharacter scans every character, so each detected event costs one pass over the
        // Character query.
        if (!TryFindCharacter(detected.InstigatorRefId, out var instigator))
        {
            // The server filters a remote ref's activation to its own drivers, which are here;
            // the only such ref is our own return of an accepted proposal.
            logger.LogInformation(
                "Script event {Kind} on {RefId:X8} by {InstigatorRefId:X8}: the instigator has no character here, not announced",
                detected.Kind, detected.RefId, detected.InstigatorRefId);
            return;
        }

        // The server does not echo this client's own proposal.
        var script = new FormId(detected.ScriptId);
        // Each kind maps to one networked event. Activation and DialogueResult also carry Seed,
        // HitWith sends FormId as the weapon, and DialogueResult sends FormId as the topic info.
        switch (detected.Kind)
        {
            case ScriptEventKind.Activation:
                events.Raise(new ScriptActivationEvent
                {
                    Instigator = instigator,
                    Area = area,
                    RefId = serverRefId,
                    Script = script,
                    Seed = detected.Seed,
                });
                break;

            case ScriptEventKind.TriggerEnter:
                events.Raise(new ScriptTriggerEnteredEvent
                {
                    Actor = instigator,
                    Area = area,
                    RefId = serverRefId,
                    Script = script,
                });
                break;

            case ScriptEventKind.TriggerLeave:
                events.Raise(new ScriptTriggerLeftEvent
                {
                    Actor = instigator,
                    Area = area,
                    RefId = serverRefId,
                    Script = script,
                });
                break;

            case ScriptEventKind.Hit:
                events.Raise(new ScriptHitEvent
                {
                    Attacker = instigator,
                    Area = area,
                    RefId = serverRefId,
                    Script = script,
                });
                break;

            case ScriptEventKind.HitWith:
                events.Raise(new ScriptHitWithEvent
                {
                    Attacker = instigator,
                    Area = area,
                    RefId = serverRefId,
                    Script = script,
                    Weapon = new FormId(detected.FormId),
                });
                break;

            case ScriptEventKind.MessageBoxButton:
                if (!instigator.TryAs<MainCharacter>(out var player))
                {
                    // No button is chosen by an NPC, so an instigator that is no player here is
                    // a defect of the server's rather than of the script's.
                    logger.LogError("Button {Button} on {RefId:X8} chosen by {InstigatorRefId:X8}, which is no player here",
                        detected.Button, detected.RefId, detected.InstigatorRefId);
                    return;
                }

                events.Raise(new ScriptButtonChosenEvent
                {
                    Player = player,
                    Area = area,
                    RefId = serverRefId,
                    Script = script,
                    Button = detected.Button,
                });
                break;

            case ScriptEventKind.DialogueResult:
                events.Raise(new ScriptDialogueResultEvent
                {
                    Talker = instigator,
                    Area = area,
                    RefId = serverRefId,
                    TopicInfo = new FormId(detected.FormId),
                    Seed = detected.Seed,
                });
                break;

            // An unlisted kind throws instead of being dropped, so a new ScriptEventKind value
            // needs a case here and a matching Replay handler.
            default:
                throw new ArgumentOutOfRangeException(nameof(detected), detected.Kind, "Unknown script event kind");
        }
    }

    /// <summary>
    /// SkipOnRaisingClient keeps the client whose game detected the event from feeding it back to
    /// its own game. Each Replay handler fills only the fields its kind uses and leaves the
    /// defaults formId 0, button -1 and seed 0 for the rest.
    /// </summary>
    [EventHandler(Stage.BeforeApply, SkipOnRaisingClient = true)]
    public void ReplayActivation(in ScriptActivationEvent ev)
        => Replay(ScriptEventKind.Activation, ev.RefId, ev.Instigator, formId: 0, button: -1, ev.Seed);

    [EventHandler(Stage.BeforeApply, SkipOnRaisingClient = true)]
    public void ReplayTriggerEntered(in ScriptTriggerEnteredEvent ev)
        => Replay(ScriptEventKind.TriggerEnter, ev.RefId, ev.Actor);

    [EventHandler(Stage.BeforeApply, SkipOnRaisingClient = true)]
    public void ReplayTriggerLeft(in ScriptTriggerLeftEvent ev)
        => Replay(ScriptEventKind.TriggerLeave, ev.RefId, ev.Actor);

    [EventHandler(Stage.BeforeApply, SkipOnRaisingClient = true)]
    public void ReplayHit(in ScriptHitEvent ev)
        => Replay(ScriptEventKind.Hit, ev.RefId, ev.Attacker);

    [EventHandler(Stage.BeforeApply, SkipOnRaisingClient = true)]
    public void ReplayHitWith(in ScriptHitWithEvent ev)
        => Replay(ScriptEventKind.HitWith, ev.RefId, ev.Attacker, formId: ev.Weapon.Value);

    /// <summary>
    /// The player is widened to Character so that Replay reads its LocalRefId like any other
    /// instigator's.
    /// </summary>
    [EventHandler(Stage.BeforeApply, SkipOnRaisingClient = true)]
    public void ReplayButtonChosen(in ScriptButtonChosenEvent ev)
        => Replay(ScriptEventKind.MessageBoxButton, ev.RefId, ev.Player.As<Character>(), button: ev.Button);

    [EventHandler(Stage.BeforeApply, SkipOnRaisingClient = true)]
    public void ReplayDialogueResult(in ScriptDialogueResultEvent ev)
        => Replay(ScriptEventKind.DialogueResult, ev.RefId, ev.Talker, formId: ev.TopicInfo.Value, seed: ev.Seed);

    /// <summary>
    /// These AfterApply handlers receive the reject reason and context and only log which mod kept
    /// the event; nothing else is done with it.
    /// </summary>
    [EventHandler(Stage.AfterApply)]
    public void OnActivationRejected(in ScriptActivationEvent ev, ScriptEventReject reason, EventContext ctx)
        => LogKept(ScriptEventKind.Activation, ev.RefId, reason, ctx);

    [EventHandler(Stage.AfterApply)]
    public void OnTriggerEnteredRejected(in ScriptTriggerEnteredEvent ev, ScriptEventReject reason, EventContext ctx)
        => LogKept(ScriptEventKind.TriggerEnter, ev.RefId, reason, ctx);

    [EventHandler(Stage.AfterApply)]
    public void OnTriggerLeftRejected(in ScriptTriggerLeftEvent ev, ScriptEventReject reason, EventContext ctx)
        => LogKept(ScriptEventKind.TriggerLeave, ev.RefId, reason, ctx);

    [EventHandler(Stage.AfterApply)]
    public void OnHitRejected(in ScriptHitEvent ev, ScriptEventReject reason, EventContext ctx)
        => LogKept(ScriptEventKind.Hit, ev.RefId, reason, ctx);

    [EventHandler(Stage.AfterApply)]
    public void OnHitWithRejected(in ScriptHitWithEvent ev, ScriptEventReject reason, EventContext ctx)
        => LogKept(ScriptEventKind.HitWith, ev.RefId, reason, ctx);

    [EventHandler(Stage.AfterApply)]
    public void OnButtonChosenRejected(in ScriptButtonChosenEvent ev, ScriptEventReject reason, EventContext ctx)
        => LogKept(ScriptEventKind.MessageBoxButton, ev.RefId, reason, ctx);

    [EventHandler(Stage.AfterApply)]
    public void OnDialogueResultRejected(in ScriptDialogueResultEvent ev, ScriptEventReject reason, EventContext ctx)
        => LogKept(ScriptEventKind.DialogueResult, ev.RefId, reason, ctx);

    /// <summary>
    /// For example, a TriggerEnter whose Actor has a LocalRefId of 0 is dropped even when the ref
    /// itself is loaded, while a missing instigator falls back to the ref's own local id.
    /// </summary>
    private void Replay(
        ScriptEventKind kind, uint serverRefId, Character? instigator,
        uint formId = 0, sbyte button = -1, ulong seed = 0)
    {
        // A result of 0 means the ref is not loaded on this client, and the check below drops it.
        var localRefId = refIds.LocalRefIdOf(serverRefId);

        // The instigator schedules and records as itself; a ref nobody here loaded has no one
        // else to play it for.
        var localInstigator = instigator is { } known
            ? known.LocalRefId
            : localRefId;

        // Either id being 0 drops the event, because the game would have no ref to run it on or no
        // one to run it as.
        if (localRefId is 0 || localInstigator is 0)
        {
            logger.LogInformation("Script event {Kind} on {RefId:X8} names a ref not loaded here, dropped",
                kind, serverRefId);
            return;
        }

        var received = new ScriptEventReceivedEvent
        {
            Kind = kind,
            RefId = localRefId,
            InstigatorRefId = localInstigator,
            FormId = formId,
            Button = button,
            Seed = seed,
        };
        // The event is passed by ref with an empty context and reaches the game only if
        // InvokeInGameIfApplicable finds that it applies.
        eventManager.InvokeInGameIfApplicable(ref received, default(EmptyContext));
    }

    private void LogKept(ScriptEventKind kind, uint refId, ScriptEventReject reason, EventContext ctx)
    {
        // ctx.CancelledBy names the mod that kept the event on this client.
        logger.LogInformation("{Mod} kept the {Kind} on {RefId:X8} to this client: {Reason}",
            ctx.CancelledBy, kind, refId, reason);
    }

    /// <summary>
    /// A linear scan that compares each character's LocalRefId and returns on the first match. If
    /// nothing matches, character is left at its default and the method returns false.
    /// </summary>
    private bool TryFindCharacter(uint localRefId, out Character character)
    {
        // Handles rather than chunks: every character view carries the set's whole id
        // component, and the set has tens of thousands across its three tables.
        foreach (var handle in entities.Query<Character>())
        {
            if (handle.LocalRefId == localRefId)
            {
                character = handle;
                return true;
            }
        }

        character = default;
        return false;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal static class Registration
    {
        /// <summary>
        /// Makes a second Register call a no-op, so Hold runs once.
        /// </summary>
        private static bool _registered;

        [ModuleInitializer]
        public static void Register()
        {
            if (_registered) return;
            _registered = true;

            ServiceRegistry.Hold<ScriptEventsBridge>();
        }
    }

    public bool Enabled => _switch.On;

    ServiceSwitch IService.Switch => _switch;
    /// <summary>
    /// Switching the service on or off does nothing extra here; the handler registered in Start
    /// stays in place.
    /// </summary>
    void IService.Switched(bool enabled) { }

    private readonly ServiceSwitch _switch = new();

    /// <summary>
    /// Set on the first Start so a repeated start does not register the detected-event handler
    /// twice.
    /// </summary>
    private bool _started;

    void IStartedService.Start()
    {
        if (_started)
            return;

        _started = true;
        Start();
    }
}
