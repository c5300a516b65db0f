/*
 * Forwards script-driven changes to a ref's state from the game harness to the server as networked
 * SDK events. Start registers five handlers, one per harness event. Each handler maps the ref's
 * local id to the server's and drops the change when no mapping exists. It then converts the
 * payload, for example integer flags to bool, a fixed buffer of variables to a list, and cell
 * coordinates plus the current area to a FullCellId, and raises the matching change event.
 * Rejections come back to the five Cooldown-stage handlers, which only log who refused and why.
 * Registration hands the type to ServiceRegistry when the module loads.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Microsoft.Extensions.Logging;
using OblivionMP.SDK.Common.Events;
using OblivionMpCSharpMod.GameEvents;
using BraviLor.Api.Idents;
using BraviLor.Api.Mapping.Events;
using BraviLor.Relay.Common.Oblivion;
using BraviLor.Relay.Common.Oblivion.ECS.Values;
using BraviLor.Relay.Common.Oblivion.Rpc;
using BraviLor.SDK.Attributes;
using BraviLor.SDK.Client.Relay.State;
using BraviLor.SDK.Events;
using BraviLor.SDK.Services;

namespace OblivionMP.SDK.Events.Bridges;

/// <summary>
/// Carries the harness's per-ref state events (<see cref="OblivionMpCSharpMod.GameEvents"/>) onto
/// the SDK's network events, for the per-ref state a script can change on the client:
///
/// <list type="bullet">
/// <item>presence (a script's disabled or open state),</item>
/// <item>the animation sequence a ref played,</item>
/// <item>script variables and linked path points,</item>
/// <item>a ref's placement after a script moved it.</item>
/// </list>
///
/// A ref the server holds no entity for is skipped, and every reject is logged.
/// </summary>
[Service]
internal sealed class RefStateEventsBridge(
    IMappedEventManager eventManager,
    INetworkedEvents events,
    RefIdLookup refIds,
    ClientState clientState,
    ILogger logger) : IStartedService
{
    /// <summary>
    /// Backs Enabled and IService.Switch. Switched has an empty body, so switching does nothing to
    /// the handlers registered in Start.
    /// </summary>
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
        // Static lambdas take the bridge as their state argument, so no closure is captured.
        eventManager.RegisterEcsEventHandler<PresenceChangeRequestedEvent, RefStateEventsBridge>(
            static (ev, self) => self.RaisePresenceChange(ev), this);

        eventManager.RegisterEcsEventHandler<SequenceChangeRequestedEvent, RefStateEventsBridge>(
            static (ev, self) => self.RaiseSequenceChange(ev), this);

        eventManager.RegisterEcsEventHandler<ScriptVariablesChangeRequestedEvent, RefStateEventsBridge>(
            static (ev, self) => self.RaiseScriptVariablesChange(ev), this);
        eventManager.RegisterEcsEventHandler<LinkedPathPointsChangeRequestedEvent, RefStateEventsBridge>(
            static (ev, self) => self.RaiseLinkedPathPointsChange(ev), this);

        eventManager.RegisterEcsEventHandler<PlacementChangeRequestedEvent, RefStateEventsBridge>(
            static (ev, self) => self.RaisePlacementChange(ev), this);
    }

    private void RaisePresenceChange(PresenceChangeRequestedEvent ev)
    {
        // A dynamic ref without an entity has nothing on the server to apply the change to.
        if (!refIds.TryGetServerRefId(ev.RefId, out var relayRefId))
        {
            // Nothing is raised for such a ref, so the change stays on this client only.
            logger.LogDebug(
                "{RefId:X8} changed presence by script but is a dynamic ref without an entity, the server holds nothing for it",
                ev.RefId);

            return;
        }

        var flag = ev.Flag;
        // The harness sends the value as an integer: 0 means false and any other value means true.
        // Flag is passed through unchanged.
        var value = ev.Value != 0;
        logger.LogInformation("Asking the server to set {Flag} {Value} on {RefId:X8}", flag, value, relayRefId);

        events.Raise(new PresenceChangeEvent { RefId = relayRefId, Flag = flag, Value = value });
    }

    private void RaiseSequenceChange(SequenceChangeRequestedEvent ev)
    {
        // Same guard as presence; without a server ref id the sequence is not reported.
        if (!refIds.TryGetServerRefId(ev.RefId, out var relayRefId))
        {
            logger.LogDebug(
                "{RefId:X8} played a sequence by script but is a dynamic ref without an entity, the server holds nothing for it",
                ev.RefId);

            return;
        }

        // LastFinished comes from the harness event; ToManaged turns it into the value
        // SequenceChangeEvent carries.
        var sequence = ev.LastFinished.ToManaged();
        logger.LogInformation(
            "Asking the server to record sequence '{Sequence}' on {RefId:X8}", sequence, relayRefId);

        events.Raise(new SequenceChangeEvent { RefId = relayRefId, Sequence = sequence });
    }

    private void RaiseScriptVariablesChange(ScriptVariablesChangeRequestedEvent ev)
    {
        // The same dynamic-ref guard as presence.
        if (!refIds.TryGetServerRefId(ev.RefId, out var relayRefId))
        {
            logger.LogDebug(
                "{RefId:X8} changed script variables but is a dynamic ref without an entity, the server holds nothing for them",
                ev.RefId);

            return;
        }

        // Only the first Count entries of Variables are sent. The list is sized to Count and
        // filled from the slice [..Count], so with Count 3 entries 0 to 2 go out and the rest are
        // ignored. With Count 0 an empty list is sent.
        var variables = new List<ScriptVariable>(ev.Count);
        variables.AddRange(ev.Variables[..ev.Count]);

        logger.LogDebug(
            "Asking the server to record {Count} script variables on {RefId:X8}, roll index {RollIndex}",
            ev.Count, relayRefId, ev.RollIndex);

        // ScriptId is wrapped as a FormId, and RollIndex travels with the list inside
        // ScriptVariablesData.
        events.Raise(new ScriptVariablesChangeEvent
        {
            RefId = relayRefId,
            Script = new FormId(ev.ScriptId),
            Variables = new ScriptVariablesData { Variables = variables, RollIndex = ev.RollIndex }
        });
    }

    private void RaiseLinkedPathPointsChange(LinkedPathPointsChangeRequestedEvent ev)
    {
        // Same dynamic-ref guard as script variables and presence.
        if (!refIds.TryGetServerRefId(ev.RefId, out var relayRefId))
        {
            logger.LogDebug(
                "{RefId:X8} changed its linked path points by script but is a dynamic ref without an entity, the server holds nothing for it",
                ev.RefId);

            return;
        }

        logger.LogInformation(
            "Asking the server to record linked path points {State} on {RefId:X8}", ev.State, relayRefId);

        // State is forwarded unchanged.
        events.Raise(new LinkedPathPointsChangeEvent { RefId = relayRefId, State = ev.State });
    }

    private void RaisePlacementChange(PlacementChangeRequestedEvent ev)
    {
        // Placement uses TryGetEntityRefId, not TryGetServerRefId like the other four; it is the
        // same lookup LockEventsBridge uses. Without an id nothing is raised.
        if (!refIds.TryGetEntityRefId(ev.RefId, out var relayRefId))
        {
            logger.LogDebug("{RefId:X8} was moved by script but has no entity, the server holds nothing for it", ev.RefId);

            return;
        }

        // The cell id needs the client's current area. With none known, the move cannot be placed
        // and is dropped with a warning.
        if (clientState.CurrentAreaId is not { } area)
        {
            logger.LogWarning("{RefId:X8} was moved by script outside an area, nothing to ask the server for", ev.RefId);
            return;
        }

        // IsExterior is an integer flag. A non-zero value builds an exterior cell from CellX and
        // CellY; for example, CellX 3 and CellY -2 give Exterior(3, -2). Zero uses the Interior id
        // and ignores the coordinates. Either one is paired with the current area.
        var cell = new FullCellId(area, ev.IsExterior != 0 ? OblivionCellIds.Exterior(ev.CellX, ev.CellY) : OblivionCellIds.Interior);

        logger.LogDebug(
            "Asking the server to place {RefId:X8} at {Position} in {Cell}",
            relayRefId, ev.Position, cell);

        // Position and Rotation are passed through as the harness gave them.
        events.Raise(new PlacementChangeEvent { RefId = relayRefId, Cell = cell, Position = ev.Position, Rotation = ev.Rotation });
    }

    /// <summary>
    /// Each Cooldown handler gets the rejected event, its reason and a context whose CancelledBy
    /// names the mod that refused. All five only log and send nothing back to the game.
    /// </summary>
    [EventHandler(Stage.Cooldown)]
    public void OnPresenceChangeRejected(in PresenceChangeEvent ev, PresenceChangeReject reason, EventContext ctx)
    {
        logger.LogInformation(
            "{Mod} refused {Flag} {Value} on {RefId:X8} by this client: {Reason}",
            ctx.CancelledBy, ev.Flag, ev.Value, ev.RefId, reason);
    }

    [EventHandler(Stage.Cooldown)]
    public void OnSequenceChangeRejected(in SequenceChangeEvent ev, SequenceChangeReject reason, EventContext ctx)
    {
        logger.LogInformation(
            "{Mod} refused sequence '{Sequence}' on {RefId:X8} by this client: {Reason}",
            ctx.CancelledBy, ev.Sequence, ev.RefId, reason);
    }

    [EventHandler(Stage.Cooldown)]
    public void OnScriptVariablesChangeRejected(
            in ScriptVariablesChangeEvent ev, ScriptVariablesChangeReject reason, EventContext ctx) =>
        logger.LogInformation(
            "{Mod} refused the script variables on {RefId:X8} by this client: {Reason}",
            ctx.CancelledBy, ev.RefId, reason);

    [EventHandler(Stage.Cooldown)]
    public void OnLinkedPathPointsChangeRejected(
            in LinkedPathPointsChangeEvent ev, LinkedPathPointsChangeReject reason, EventContext ctx) =>
        logger.LogInformation(
            "{Mod} refused linked path points {State} on {RefId:X8} by this client: {Reason}",
            ctx.CancelledBy, ev.State, ev.RefId, reason);

    [EventHandler(Stage.Cooldown)]
    public void OnPlacementChangeRejected(in PlacementChangeEvent ev, PlacementChangeReject reason, EventContext ctx) =>
        logger.LogInformation(
            "{Mod} refused the placement of {RefId:X8} at {Position} by this client: {Reason}, the server's state comes back",
            ctx.CancelledBy, ev.RefId, ev.Position, reason);
    [EditorBrowsable(EditorBrowsableState.Never)]
    internal static class Registration
    {
        private static bool _registered;

        [ModuleInitializer]
        public static void Register()
        {
            // Runs when the module loads. The flag makes any later call a no-op, so the type is
            // held by ServiceRegistry only once.
            if (_registered)
                return;

            _registered = true;

            ServiceRegistry.Hold<RefStateEventsBridge>();
        }
    }
}
