/*
 * Bridges the game harness's lock events and the networked SDK events in both directions. Start
 * registers three handlers on the mapped event manager. Each one finds this client's own
 * MainCharacter, converts the game's local ref id to the server's, and raises a claim, release or
 * lock-change event. Results come back through the attributed handlers. A claim for this client's
 * player, or one rejected as not the server's to settle, becomes a LockpickAcceptedEvent sent to
 * the game, with the ref id converted back to local. Registration hands the type to
 * ServiceRegistry when the module loads.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Microsoft.Extensions.Logging;
using OblivionMP.SDK.Common.Archetypes;
using OblivionMP.SDK.Common.Events;
using OblivionMpCSharpMod;
using OblivionMpCSharpMod.GameEvents;
using OblivionMpCSharpMod.Resources;
using BraviLor.Api.Idents;
using BraviLor.Api.Mapping.Events;
using BraviLor.Api.Mapping.Tags;
using BraviLor.Api.Multiplayer.Client;
using BraviLor.SDK.Attributes;
using BraviLor.SDK.Client.Entities;
using BraviLor.SDK.Events;
using BraviLor.SDK.Services;

namespace OblivionMP.SDK.Events.Bridges;

/// <summary>
/// Carries the harness's lock events (<see cref="OblivionMpCSharpMod.GameEvents"/>) onto the SDK's
/// network events and back.
///
/// A local lockpick is raised as a <see cref="LockpickClaimEvent"/>. When the claim comes back for
/// this client's own character, or is rejected as not being the server's to settle, the game is
/// told it may go ahead with the pick. A pick held by someone else shows a message instead.
/// Releasing a pick is raised as a <see cref="LockpickReleaseEvent"/>, and a lock change asked for
/// locally is raised as a <see cref="LockChangeEvent"/>.
/// </summary>
[Service]
internal sealed class LockEventsBridge(
    IMappedEventManager eventManager,
    INetworkedEvents events,
    IEntities entities,
    IRelayClient relayClient,
    RefIdLookup refIds,
    NativeHudControl hud,
    ILogger logger) : IStartedService
{
    /// <summary>
    /// Backs both Enabled and IService.Switch; Switched has an empty body, so switching does no
    /// work in this class.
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
        // The lambdas are static and cannot capture, so the bridge is passed as the state argument
        // and comes back as self. Each harness event type goes to one Raise method.
        eventManager.RegisterEcsEventHandler<LockpickRequestedEvent, LockEventsBridge>(static (ev, self) => self.RaiseClaim(ev), this);
        eventManager.RegisterEcsEventHandler<LockpickReleasedEvent, LockEventsBridge>(static (ev, self) => self.RaiseRelease(ev), this);
        eventManager.RegisterEcsEventHandler<LockChangeRequestedEvent, LockEventsBridge>(static (ev, self) => self.RaiseChange(ev), this);
    }

    private void RaiseClaim(LockpickRequestedEvent ev)
    {
        if (!TryFindOwnCharacter(out var picker))
        {
            // With no character of our own there is nobody to ask the server for, so the pick
            // goes ahead locally.
            logger.LogWarning(
                "Lockpick on {RefId:X8} before this client has a character, picking it locally",
                ev.RefId);

            var accepted = new LockpickAcceptedEvent(ev.RefId);
            eventManager.InvokeInGameIfApplicable(ref accepted, default(EmptyContext));
            return;
        }

        // The server knows the ref by its own id; a ref with no entity mapping keeps its local id
        // (see ServerRefIdOf).
        var refId = ServerRefIdOf(ev.RefId);
        logger.LogInformation("Asking the server to pick {RefId:X8}", refId);

        events.Raise(new LockpickClaimEvent { Picker = picker, RefId = refId });
    }

    [EventHandler(Stage.Main)]
    public void OnLockpickClaim(in LockpickClaimEvent ev)
    {
        // Claims from every player arrive here. Only a claim whose picker is this client's player
        // becomes an accepted pick, and nothing is accepted before the relay has a player id.
        if (relayClient.PlayerId is not { } localPlayer || ev.Picker.PlayerId != localPlayer)
        {
            return;
        }

        // RaiseClaim sent the server's ref id, so it is mapped back to the id the game knows
        // before accepting.
        var accepted = new LockpickAcceptedEvent(LocalRefIdOf(ev.RefId));
        eventManager.InvokeInGameIfApplicable(ref accepted, default(EmptyContext));
    }

    [EventHandler(Stage.Cooldown)]
    public void OnLockpickClaimRejected(in LockpickClaimEvent ev, LockpickReject reason, EventContext ctx)
    {
        switch (reason)
        {
            // Both reasons leave the lock to this client, so the pick is accepted exactly as in
            // OnLockpickClaim.
            case LockpickReject.NotServerAuthored:
            case LockpickReject.LockpickNoEntity:
                logger.LogInformation(
                    "Lockpick on {RefId:X8} is not the server's to settle ({Reason}), picking it locally",
                    ev.RefId, reason);

                var accepted = new LockpickAcceptedEvent(LocalRefIdOf(ev.RefId));
                eventManager.InvokeInGameIfApplicable(ref accepted, default(EmptyContext));
                break;

            case LockpickReject.LockpickSomeoneElse:
                // Another player holds the lock, so the game never gets an acceptance; the player
                // only sees the built-in text at the top.
                hud.ShowMessage(BuiltinTexts.LockpickSomeoneElse, MessagePosition.Top, 3);
                break;

            // A mod cancelled or ignored the claim. ctx.CancelledBy names it in the log, and the
            // game gets no acceptance.
            case LockpickReject.Cancelled:
            case LockpickReject.LockpickIgnored:
                logger.LogInformation(
                    "{Mod} refused the lockpick on {RefId:X8}: {Reason}", ctx.CancelledBy, ev.RefId, reason);
                break;

            default:
                // Any other LockpickReject value throws instead of being dropped.
                throw new ArgumentOutOfRangeException(nameof(reason), reason, "Unknown lockpick reject reason");
        }
    }

    private void RaiseRelease(LockpickReleasedEvent ev)
    {
        // Unlike RaiseClaim, a release with no own character is dropped without a log entry.
        if (!TryFindOwnCharacter(out var picker))
        {
            return;
        }

        events.Raise(new LockpickReleaseEvent { Picker = picker, RefId = ServerRefIdOf(ev.RefId) });
    }

    private void RaiseChange(LockChangeRequestedEvent ev)
    {
        if (!TryFindOwnCharacter(out var actor))
        {
            logger.LogWarning(
                "Lock change on {RefId:X8} before this client has a character, nothing to ask the server for",
                ev.RefId);

            return;
        }

        // IsLocked arrives as an integer: 0 becomes false (unlock), and any other value, such as
        // 1, becomes true. Level and Source pass through unchanged.
        var change = new LockChangeEvent
        {
            Actor = actor,
            RefId = ServerRefIdOf(ev.RefId),
            IsLocked = ev.IsLocked != 0,
            Level = ev.Level,
            Source = ev.Source
        };

        logger.LogInformation(
            "Asking the server to {Change} {RefId:X8} ({Source})",
            change.IsLocked ? "lock" : "unlock", change.RefId, change.Source);

        events.Raise(change);
    }

    [EventHandler(Stage.Cooldown)]
    public void OnLockChangeRejected(in LockChangeEvent ev, LockChangeReject reason, EventContext ctx)
    {
        // Only logged; nothing is sent to the game from here.
        logger.LogInformation(
            "{Mod} refused to {Change} {RefId:X8} ({Source}): {Reason}, the server's state comes back",
            ctx.CancelledBy, ev.IsLocked ? "lock" : "unlock", ev.RefId, ev.Source, reason);
    }

    /// <summary>
    /// Local to server. When the lookup finds no entity, for example local id 0x0001A2B3 with no
    /// mapping, the same 0x0001A2B3 is sent.
    /// </summary>
    private uint ServerRefIdOf(uint localRefId) =>
        refIds.TryGetEntityRefId(localRefId, out var serverRefId) ? serverRefId : localRefId;

    private uint LocalRefIdOf(uint serverRefId)
    {
        var localRefId = refIds.LocalRefIdOf(serverRefId);
        // Server to local. The lookup gives 0 when it knows no local id, and then the server id is
        // used as is, mirroring ServerRefIdOf.
        return localRefId != 0 ? localRefId : serverRefId;
    }

    private bool TryFindOwnCharacter(out MainCharacter character)
    {
        // With no player id yet, no character can be this client's, so this returns false without
        // querying entities.
        if (relayClient.PlayerId is { } localPlayer)
        {
            // A linear scan; the first MainCharacter whose PlayerId matches the local player is
            // returned.
            foreach (var found in entities.Query<MainCharacter>())
            {
                if (found.PlayerId == localPlayer)
                {
                    character = found;
                    return true;
                }
            }
        }

        character = default;
        return false;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal static class Registration
    {
        private static bool _registered;

        [ModuleInitializer]
        public static void Register()
        {
            // ModuleInitializer runs Register when the module loads. The flag turns any later call
            // into a no-op, so the type is held only once.
            if (_registered)
                return;

            _registered = true;

            ServiceRegistry.Hold<LockEventsBridge>();
        }
    }
}
