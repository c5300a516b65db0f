/*
 * Sends a door transition reported by the local game to the server as a networked event raised as
 * this client's MainCharacter, and logs the refusal when one comes back. Raise first drops
 * transitions whose activator is not owned here, using IsControlledHere. It then finds the owned
 * character with TryFindOwnCharacter, maps the door's ref id, and raises the request. A transition
 * dropped at either check is only logged. The archetype query is built once from the world when
 * the service is constructed and is reused for every ownership check.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Friflo.Engine.ECS;
using Microsoft.Extensions.Logging;
using OblivionMP.SDK.Common.Archetypes;
using OblivionMP.SDK.Common.Events;
using OblivionMpCSharpMod.ECS.Components;
using OblivionMpCSharpMod.GameEvents;
using BraviLor.Api.ECS.Worlds;
using BraviLor.Api.Mapping.Events;
using BraviLor.Api.Multiplayer.Client;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Relay.Common.Oblivion.Rpc;
using BraviLor.SDK.Attributes;
using BraviLor.SDK.Client.Entities;
using BraviLor.SDK.Events;
using BraviLor.SDK.Services;

namespace OblivionMP.SDK.Events.Bridges;

/// Translates a door transition the game started locally into a request
/// to the server, which decides whether the door moves.
///
/// A transition set off by an activator is reported only by the client
/// whose player owns that activator; a transition without an activator
/// is reported as scripted.
[Service]
internal sealed class DoorEventsBridge(
    IMappedEventManager eventManager,
    INetworkedEvents events,
    IEntities entities,
    IRelayClient relayClient,
    RefIdLookup refIds,
    Store world,
    ILogger logger) : IStartedService
{
    IMappedEventManager eventManager = eventManager;
    INetworkedEvents events = events;
    IEntities entities = entities;
    IRelayClient relayClient = relayClient;
    RefIdLookup refIds = refIds;
    private readonly ILogger logger = logger;

    private readonly ArchetypeQuery<MetadataComponent, LocalRefIdComponent> _actors
        = world.Query<MetadataComponent, LocalRefIdComponent>();

    private readonly ServiceSwitch _switch = new();

    public bool Enabled => _switch.On;

    ServiceSwitch IService.Switch => _switch;

    void IService.Switched(bool enabled)
    { }

    private bool _started;

    void IStartedService.Start()
    {
        if (_started)
            return;

        _started = true;

        Start();
    }

    private void Start()
    {
        eventManager.RegisterEcsEventHandler<DoorTransitionRequestedEvent, DoorEventsBridge>(
            (ev, self) => self.Raise(ev),
            this
        );
    }

    private void Raise(DoorTransitionRequestedEvent ev)
    {
        // An ActivatorRefId of zero means there is no activator. That skips the ownership check,
        // and the source is later marked as Scripted.
        if (ev.ActivatorRefId != 0 && !IsControlledHere(ev.ActivatorRefId))
        {
            // Only the client whose player owns the activator reports
            // the transition.
            logger.LogInformation(
                "Door {RefId:X8} {Transition} by {ActivatorRefId:X8} is not ours to report",
                ev.RefId,
                ev.Transition,
                ev.ActivatorRefId
            );

            return;
        }

        if (!TryFindOwnCharacter(out MainCharacter character))
        {
            // Without an owned character there is nothing to send the
            // request as.
            logger.LogWarning(
                "Door {RefId:X8} {Transition} before this client has a character, nothing to ask the server for",
                ev.RefId,
                ev.Transition
            );

            return;
        }

        DoorTransitionEvent request = new()
        {
            Actor = character,
            RefId = refIds.TryGetEntityRefId(ev.RefId, out uint mappedRefId)
                ? mappedRefId
                : ev.RefId,
            Transition = ev.Transition,
            Source = ev.ActivatorRefId != 0
                ? DoorTransitionSource.Door
                : DoorTransitionSource.Scripted,
        };

        logger.LogInformation(
            "Asking the server to {Transition} door {RefId:X8} ({Source})",
            request.Transition,
            request.RefId,
            request.Source
        );

        events.Raise(request);
    }

    /// Logs a door transition that was refused.
    [EventHandler(Stage.Rejected)]
    public void OnDoorTransitionRejected(
        in DoorTransitionEvent ev,
        DoorTransitionReject reason,
        EventContext ctx
    )
    {
        // ctx.CancelledBy names whoever cancelled the event. This handler only logs and changes no
        // state.
        logger.LogInformation(
            "{Mod} refused to {Transition} door {RefId:X8} ({Source}): {Reason}, the server's state comes back",
            ctx.CancelledBy, ev.Transition, ev.RefId, ev.Source, reason
        );
    }

    /// Whether an entity carrying the activator's local game reference is
    /// owned by this client's player.
    private bool IsControlledHere(uint localRefId)
    {
        // Without a player id, no activator counts as owned, so every activated transition is
        // dropped until the client has one.
        if (relayClient.PlayerId is not { } localPlayer)
            return false;

        bool controlled = false;

        // Visits every matching entity without stopping early. One entity carrying the ref id with
        // this player as owner is enough to return true.
        _actors.ForEachEntity(
            (ref MetadataComponent metadata, ref LocalRefIdComponent local, Entity entity) =>
            {
                if (local.RefId == localRefId && metadata.Owner == localPlayer)
                    controlled = true;
            }
        );

        return controlled;
    }

    private bool TryFindOwnCharacter(out MainCharacter character)
    {
        if (relayClient.PlayerId is { } playerId)
        {
            // The first MainCharacter whose PlayerId matches is used; the query's order decides
            // which one if there are several.
            foreach (var own in entities.Query<MainCharacter>())
            {
                if (own.PlayerId != playerId)
                    continue;

                character = own;
                return true;
            }
        }

        // Reached both when there is no player id and when no character matches; either way the
        // transition is dropped with a warning.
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
            if (_registered)
                return;

            _registered = true;

            ServiceRegistry.Hold<DoorEventsBridge>();
        }
    }
}
