/*
 * Client-side RPC endpoint for the core contracts. Each Send method builds a reliable, ordered
 * relay message to the server whose code is the contract number plus ServerRpcManifest.Offset,
 * writes its arguments in a fixed order and hands it to RelayClient. Incoming traffic is narrower:
 * InitRpc registers OnServerEvent for the NpcFoundInAnotherArea code, and DeInitRpc removes that
 * same handler. The event is decoded on receipt, and the work then moves to the game thread, where
 * the entity actor state chooses which local reference to disable. A module initializer declares
 * the class as a client-side handler set.
 */
using LiteNetLib;
using LiteNetLib.Utils;
using OblivionMP.SDK.Common;
using BraviLor.Api.Idents;
using BraviLor.Api.Multiplayer.Client;
using BraviLor.Api.Multiplayer.Protocol;
using BraviLor.Api.Multiplayer.Protocol.Enums;
using BraviLor.Api.Multiplayer.RPC;
using BraviLor.Relay.Common.Oblivion.Rpc;
using BraviLor.Relay.Common.Oblivion.Rpc.Values;
using BraviLor.SDK.Attributes;
using OblivionMpCSharpMod.State;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace OblivionMpCSharpMod.RPC;

[RpcHandlersFor(typeof(CoreRpcContracts))]
internal partial class RpcHandlers : RpcBase
{
    private readonly OblivionMpEntityActorState _entityActorState;
    private readonly ILogger _logger;

    public RpcHandlers(
        OblivionMpEntityActorState entityActorState,
        ILogger logger
    )
    {
        _entityActorState = entityActorState;
        _logger = logger;
    }

    public void SendDiscoveredCellActors(FullCellId cellId, DiscoveredCellActorsData actors)
    {
        // The receiver reads fields in write order, so the cell id must be written before the
        // actor data; reordering these calls changes the wire format.
        var relayMessage = RelayMessage.ToServer((RelayMessageCode)(CoreRpcContracts.DiscoveredCellActors + ServerRpcManifest.Offset), DeliveryMethod.ReliableOrdered);
        var writer = relayMessage.Writer;
        cellId.Serialize(writer);
        actors.Serialize(writer);
        RelayClient.SendMessage(relayMessage);
    }

    public void SendDiscoveredCellSpawners(FullCellId cellId, DiscoveredCellSpawnersData spawners)
    {
        var relayMessage = RelayMessage.ToServer((RelayMessageCode)(CoreRpcContracts.DiscoveredCellSpawners + ServerRpcManifest.Offset), DeliveryMethod.ReliableOrdered);
        var writer = relayMessage.Writer;
        cellId.Serialize(writer);
        spawners.Serialize(writer);
        RelayClient.SendMessage(relayMessage);
    }

    public void SendDiscoveredLeveledLists(DiscoveredLeveledListsData lists)
    {
        // Unlike the cell messages, this payload has no cell id, only the serialized lists.
        var relayMessage = RelayMessage.ToServer((RelayMessageCode)(CoreRpcContracts.DiscoveredLeveledLists + ServerRpcManifest.Offset), DeliveryMethod.ReliableOrdered);
        var writer = relayMessage.Writer;
        lists.Serialize(writer);
        RelayClient.SendMessage(relayMessage);
    }

    public void SendDiscoveredUnmappedActor(FullCellId cellId, uint refId)
    {
        var relayMessage = RelayMessage.ToServer((RelayMessageCode)(CoreRpcContracts.DiscoveredUnmappedActor + ServerRpcManifest.Offset), DeliveryMethod.ReliableOrdered);
        var writer = relayMessage.Writer;
        cellId.Serialize(writer);
        // The reference id follows the cell id as a raw uint.
        writer.Put(refId);
        RelayClient.SendMessage(relayMessage);
    }

    public void SendMarkCellDiscovered(FullCellId cellId)
    {
        var relayMessage = RelayMessage.ToServer((RelayMessageCode)(CoreRpcContracts.MarkCellDiscovered + ServerRpcManifest.Offset), DeliveryMethod.ReliableOrdered);
        var writer = relayMessage.Writer;
        cellId.Serialize(writer);
        RelayClient.SendMessage(relayMessage);
    }

    public void SendNpcFollowedThroughDoor(uint refId)
    {
        var relayMessage = RelayMessage.ToServer((RelayMessageCode)(CoreRpcContracts.NpcFollowedThroughDoor + ServerRpcManifest.Offset), DeliveryMethod.ReliableOrdered);
        // The payload is just the reference id, with no cell.
        relayMessage.Writer.Put(refId);
        RelayClient.SendMessage(relayMessage);
    }

    private void OnNpcFoundInAnotherArea(uint refId)
    {
        // A result of 0 makes the code fall back to the server's own refId. Example: server refId
        // 0x0001A2B3 with a kept local 0xFF000010 disables 0xFF000010, but with 0 returned it
        // disables 0x0001A2B3.
        var localRefId = _entityActorState.TakeKeptRefId(refId);
        var toDisable = localRefId != 0 ? localRefId : refId;

        _logger.LogInformation(
            "Npc refId={RefId:X8} lives in another area on the server, disabling our copy refId={LocalRefId:X8} of it",
            refId,
            toDisable);

        _entityActorState.DisableRef(toDisable);
    }

    public void SendNpcLeftThroughDoor(uint refId, FullCellId destination)
    {
        var relayMessage = RelayMessage.ToServer((RelayMessageCode)(CoreRpcContracts.NpcLeftThroughDoor + ServerRpcManifest.Offset), DeliveryMethod.ReliableOrdered);
        var writer = relayMessage.Writer;
        // Here refId is written before the destination cell, the reverse of the cell-first layout
        // of the discovery messages.
        writer.Put(refId);
        destination.Serialize(writer);
        RelayClient.SendMessage(relayMessage);
    }

    public void SendNpcStayedBehind(uint refId)
    {
        var relayMessage = RelayMessage.ToServer((RelayMessageCode)(CoreRpcContracts.NpcStayedBehind + ServerRpcManifest.Offset), DeliveryMethod.ReliableOrdered);
        relayMessage.Writer.Put(refId);
        RelayClient.SendMessage(relayMessage);
    }

    public void SendRotateCellMasters()
    {
        // Carries no payload; the message code alone is the request.
        var relayMessage = RelayMessage.ToServer((RelayMessageCode)(CoreRpcContracts.RotateCellMasters + ServerRpcManifest.Offset), DeliveryMethod.ReliableOrdered);
        RelayClient.SendMessage(relayMessage);
    }

    public void SendSummonEnded(uint requestId)
    {
        var relayMessage = RelayMessage.ToServer((RelayMessageCode)(CoreRpcContracts.SummonEnded + ServerRpcManifest.Offset), DeliveryMethod.ReliableOrdered);
        relayMessage.Writer.Put(requestId);
        RelayClient.SendMessage(relayMessage);
    }

    public void SendSummonRequested(FullCellId cellId, PlayerId masterPlayer, uint masterRefId, SummonRequestData request)
    {
        var relayMessage = RelayMessage.ToServer((RelayMessageCode)(CoreRpcContracts.SummonRequested + ServerRpcManifest.Offset), DeliveryMethod.ReliableOrdered);
        var writer = relayMessage.Writer;
        // Fixed order: cell, master player, master refId, then the request data.
        cellId.Serialize(writer);
        masterPlayer.Serialize(writer);
        writer.Put(masterRefId);
        request.Serialize(writer);
        RelayClient.SendMessage(relayMessage);
    }

    private void OnServerEvent(ServerEventHeader header, NetDataReader reader)
    {
        // Subtracting the offset maps the wire code back to a contract number; any code without a
        // case is ignored.
        switch ((ushort)header.EventCode - ServerRpcManifest.Offset)
        {
            case CoreRpcContracts.NpcFoundInAnotherArea:
                {
                    // The reader is consumed here, before queuing, so only the captured uint
                    // reaches the game thread.
                    var refId = reader.GetUInt();
                    RunOnGameThread(() => OnNpcFoundInAnotherArea(refId));
                }
                break;
        }
    }

    protected override void InitRpc()
    {
        // DeInitRpc must remove the same code and delegate, or the handler stays attached after
        // shutdown.
        RelayClient.AddServerRpcMessageHandler((RelayMessageCode)(CoreRpcContracts.NpcFoundInAnotherArea + ServerRpcManifest.Offset), OnServerEvent);
    }

    protected override void DeInitRpc()
    {
        RelayClient.RemoveServerRpcMessageHandler((RelayMessageCode)(CoreRpcContracts.NpcFoundInAnotherArea + ServerRpcManifest.Offset), OnServerEvent);
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal static class Registration
    {
        private static bool _registered;

        [ModuleInitializer]
        public static void Register()
        {
            // The flag makes repeated calls a no-op, so the handler type is declared once per
            // process.
            if (_registered) return;
            _registered = true;

            RpcHandlerRegistry.Declare<RpcHandlers>(RpcSide.Client);
        }
    }

}
