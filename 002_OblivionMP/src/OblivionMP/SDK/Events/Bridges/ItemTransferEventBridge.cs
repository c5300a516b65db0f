/*
 * Turns the game's item transfer requests into networked ItemTransferEvents for the server. A
 * request is logged and dropped in three cases: this client has no player id yet, a cause other
 * than PickedUp or Create names a form with no networked form id, or a drop happens while the
 * client has no current area. Holders and the merchant are rewritten from local refIds to server
 * refIds, and an actor that is a remote player's main character becomes that player. Drops also
 * carry the cell, position and rotation.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Microsoft.Extensions.Logging;
using OblivionMpCSharpMod.ECS.Registry;
using OblivionMpCSharpMod.GameEvents;
using OblivionMP.SDK.Archetypes.Mixins;
using OblivionMP.SDK.Common.Archetypes;
using OblivionMP.SDK.Common.Archetypes.Mixins;
using OblivionMP.SDK.Common.Events;
using BraviLor.Api.Idents;
using BraviLor.Api.Mapping.Events;
using BraviLor.Api.Multiplayer.Client;
using BraviLor.Relay.Common.Oblivion;
using BraviLor.Relay.Common.Oblivion.ECS.Values;
using BraviLor.Relay.Common.Oblivion.Rpc;
using BraviLor.SDK.Attributes;
using BraviLor.SDK.Client.Entities;
using BraviLor.SDK.Client.Relay.State;
using BraviLor.SDK.Events;
using BraviLor.SDK.Services;

namespace OblivionMP.SDK.Events.Bridges;

// Translates the game's item transfer request events into the networked ItemTransferEvent and sends it to the server.

[Service]
internal sealed partial class ItemTransferEventBridge(
    IMappedEventManager eventManager,
    INetworkedEvents events,
    IEntities entities,
    IRelayClient relayClient,
    DynamicFormRegistry dynamicFormRegistry,
    ClientState clientState,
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
        eventManager.RegisterEcsEventHandler<ItemTransferRequestedEvent, ItemTransferEventBridge>(
            static (@event, self) => self.SendRequestItemTransfer(@event), this);
    }

    private void SendRequestItemTransfer(ItemTransferRequestedEvent request)
    {
        // The player id is needed to name the local player as a holder, so nothing is sent before
        // this client has one.
        if (relayClient.PlayerId is not { } localPlayer)
        {
            logger.LogWarning("{Cause} of form {BaseId:X8} before this client has a player, nothing to ask the server for",
                request.Cause, request.BaseId);
            return;
        }

        // Every cause but these two needs the networked id of the item's form.

        var formNetId = default(NetworkFormId);
        // PickedUp and Create skip the lookup and send the stack with a default NetworkFormId. For
        // any other cause, a form missing from the dynamic form registry refuses the whole
        // transfer.
        if (request.Cause is not (ItemTransferCause.PickedUp or ItemTransferCause.Create) &&
            !dynamicFormRegistry.TryGetFormNetId(request.BaseId, out formNetId))
        {
            logger.LogError("{Cause} of form {BaseId:X8}: the form has no networked form entity, the transfer is refused",
                request.Cause, request.BaseId);
            return;
        }

        // A merchant refId of 0 means no merchant and is sent as 0 without a lookup; a non-zero
        // one goes through ServerRefIdOf. HolderOf throws ArgumentOutOfRangeException for an
        // unknown holder kind, and that exception propagates out of this method.
        var @event = new ItemTransferEvent
        {
            Cause = request.Cause,
            From = HolderOf(request.FromKind, request.FromRefId, localPlayer),
            To = HolderOf(request.ToKind, request.ToRefId, localPlayer),
            Stack = new ItemStackData
            {
                BaseId = formNetId,
                Count = request.Count,
                Durability = request.Durability,
                Charge = request.Charge,
            },
            MerchantRefId = request.MerchantRefId != 0
                ? ServerRefIdOf(request.MerchantRefId)
                : 0,
            UnitValue = request.UnitValue,
            Price = request.Price,
        };

        // Only drops carry a placement. The cell is built from the current area plus either the
        // exterior grid cell or the interior cell id, chosen by whether IsExterior is non-zero.
        if (request.Cause == ItemTransferCause.Drop)
        {
            if (clientState.CurrentAreaId is not { } area)
            {
                logger.LogWarning("Dropped {Count} of form {BaseId:X8} outside an area, nothing to ask the server for",
                    request.Count, request.BaseId);
                return;
            }

            @event.Placement = new ItemPlacement
            {
                Cell = new FullCellId(area,
                    request.IsExterior != 0
                        ? OblivionCellIds.Exterior(request.CellX, request.CellY)
                        : OblivionCellIds.Interior),
                Position = request.Position,
                Rotation = request.Rotation,
            };
        }

        // The log shows the local BaseId from the request, not the networked id placed in the
        // stack.
        logger.LogInformation("Asking the server for {Cause} of {Count} of {BaseId} from {FromKind} {From:X8} / {FromPlayer} to {ToKind} {To:X8} / {ToPlayer}",
            @event.Cause, request.Count, request.BaseId, @event.From.Kind, @event.From.RefId, @event.From.Player,
            @event.To.Kind, @event.To.RefId, @event.To.Player);
        events.Raise(@event);
    }

    // Maps a holder given by the game's local refId onto the server's view: a remote player's character becomes that player, anything else takes its server refId.

    private ItemHolder HolderOf(ItemHolderKind kind, uint localRefId, PlayerId localPlayer) => kind switch
    {
        ItemHolderKind.Nobody => default,
        ItemHolderKind.LocalPlayer => ItemHolder.OfPlayer(localPlayer),
        ItemHolderKind.Actor => TryGetRemotePlayer(localRefId, out var player)
            ? ItemHolder.OfPlayer(player)
            : ItemHolder.Of(kind, ServerRefIdOf(localRefId)),
        ItemHolderKind.Container or ItemHolderKind.ContainerRef =>
            ItemHolder.Of(kind, ServerRefIdOf(localRefId)),
        _ => throw new ArgumentOutOfRangeException(nameof(kind), kind, "Unknown item holder kind"),
    };

    // Returns the server refId of the entity with this local refId, or the local refId itself when no entity has a server one.

    private uint ServerRefIdOf(uint localRefId)
    {
        var resolved = localRefId;
        // Scans every entity that has both a RefIdMixin and a LocalRefId. A match whose server
        // refId is 0 is skipped, and when several entities match, the last one seen wins. For
        // example, local refId 0x00012345 with no matching entity comes back unchanged.
        foreach (var (refIdMixin, localRefIdMixin) in entities.Query<RefIdMixin, LocalRefId>())
        {
            if (localRefIdMixin.RefId == localRefId && refIdMixin.RefId != 0)
            {
                resolved = refIdMixin.RefId;
            }
        }

        return resolved;
    }

    // Finds the player whose main character has this local refId.

    private bool TryGetRemotePlayer(uint localRefId, out PlayerId player)
    {
        var resolved = PlayerId.Invalid;
        // Walks every main character, and the last match wins. PlayerId.Invalid doubles as "not
        // found", so the method returns false when nothing matches, and HolderOf then falls back
        // to the actor's server refId.
        foreach (var character in entities.Query<MainCharacter>())
        {
            if (character.As<Character>().LocalRefId == localRefId)
            {
                resolved = character.PlayerId;
            }
        }

        player = resolved;
        return resolved != PlayerId.Invalid;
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

            ServiceRegistry.Hold<ItemTransferEventBridge>();
        }
    }
}
