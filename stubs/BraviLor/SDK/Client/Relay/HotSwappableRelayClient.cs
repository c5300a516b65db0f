// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using BraviLor.Api.Async;
using BraviLor.Api.ECS.Managers;
using BraviLor.Api.ECS.Worlds;
using BraviLor.Api.Idents;
using BraviLor.Api.Multiplayer.Client;
using BraviLor.Api.Multiplayer.ECS.Managers;
using BraviLor.Api.Multiplayer.ECS.Registry;
using BraviLor.Api.Multiplayer.ECS.Systems;
using BraviLor.Api.Multiplayer.Protocol;
using BraviLor.Api.Multiplayer.Protocol.Enums;
using BraviLor.Api.Multiplayer.RPC;
using BraviLor.SDK.Client.Relay.State;
using LiteNetLib.Utils;
using Microsoft.Extensions.Logging;

namespace BraviLor.SDK.Client.Relay;

/// <summary>
/// The relay client the mod holds for its whole life, whichever connection is behind it. Work meant
/// for the relay goes through <see cref="Scheduler"/>, which is the receive step's, so it runs on the
/// world's thread rather than in the caller's callback. Handlers added before a connection is
/// attached are kept and moved to each connection attached. It owns the replication, which outlives
/// connections, and serves the connection in the receive step of each frame: first what this client
/// changed goes out, then what came in is applied.
/// </summary>
public class HotSwappableRelayClient : IRelayClient, IRpcClient
{
    private readonly List<(RelayMessageCode Code, Action<ServerEventHeader, NetDataReader> Handler)> _serverHandlers = [];
    private readonly List<(RelayMessageCode Code, Action<CustomRelayEventHeader, NetDataReader> Handler)> _clientHandlers = [];
    private readonly ReceiveSystem _receiveSystem;
    private readonly ClientReplication _replication;
    private RelayClient? _client;

    public HotSwappableRelayClient(ReceiveSystem receiveSystem, Store world, ClientState state,
        INetworkedComponentRegistry components, INetworkedEntityManager entities, EntityDeleteManager deletes, ILogger logger)
    {
        _receiveSystem = receiveSystem;
        _replication = new ClientReplication(world, state, components, entities, deletes, receiveSystem, logger);
        receiveSystem.Receiving += () =>
        {
            _replication.SendChanges();
            _client?.Poll();
        };
    }

    public Scheduler Scheduler => _receiveSystem.Scheduler;

    public event Action<int>? OnPingUpdated;

    /// <summary>Puts <paramref name="client"/> behind this one in place of the previous connection.</summary>
    public void Attach(RelayClient client)
    {
        if (_client != null)
        {
            foreach (var (code, handler) in _serverHandlers)
                _client.RemoveServerRpcMessageHandler(code, handler);
            foreach (var (code, handler) in _clientHandlers)
                _client.RemoveClientRpcMessageHandler(code, handler);
            _client.OnPingUpdated -= RaisePingUpdated;
            _client.Replication = null;
            _client.EventReceiver = null;
        }

        _client = client;
        client.Replication = _replication;
        client.EventReceiver = reader => EventReceived?.Invoke(reader);
        _replication.Client = client;
        foreach (var (code, handler) in _serverHandlers)
            client.AddServerRpcMessageHandler(code, handler);
        foreach (var (code, handler) in _clientHandlers)
            client.AddClientRpcMessageHandler(code, handler);
        client.OnPingUpdated += RaisePingUpdated;
    }

    /// <summary>The networked events the relay delivers, on the world's thread in the frame.</summary>
    internal event Action<NetDataReader>? EventReceived;

    internal void SendEvent(NetDataWriter packet) => _client?.Send(packet);

    public void Connect() => _client?.Connect();

    public void Disconnect() => _client?.Disconnect();

    public void JoinArea(AreaId area) => _client?.JoinArea(area);

    public void LeaveArea() => _client?.LeaveArea();

    public ReadOnlyMemory<CellId>? RequestedActiveCells => _client?.RequestedActiveCells;

    /// <summary>With no connection attached the request goes nowhere.</summary>
    public void RequestSetActiveCells(IEnumerable<CellId> cells) => _client?.RequestSetActiveCells(cells);

    /// <summary>With no connection attached the message goes nowhere.</summary>
    public void SendMessage(RelayMessage message) => _client?.SendMessage(message);

    public void AddServerRpcMessageHandler(RelayMessageCode code, Action<ServerEventHeader, NetDataReader> handler)
    {
        _serverHandlers.Add((code, handler));
        _client?.AddServerRpcMessageHandler(code, handler);
    }

    public void RemoveServerRpcMessageHandler(RelayMessageCode code, Action<ServerEventHeader, NetDataReader> handler)
    {
        _serverHandlers.Remove((code, handler));
        _client?.RemoveServerRpcMessageHandler(code, handler);
    }

    public void AddClientRpcMessageHandler(RelayMessageCode code, Action<CustomRelayEventHeader, NetDataReader> handler)
    {
        _clientHandlers.Add((code, handler));
        _client?.AddClientRpcMessageHandler(code, handler);
    }

    public void RemoveClientRpcMessageHandler(RelayMessageCode code, Action<CustomRelayEventHeader, NetDataReader> handler)
    {
        _clientHandlers.Remove((code, handler));
        _client?.RemoveClientRpcMessageHandler(code, handler);
    }

    /// <summary>Null while no connection is attached.</summary>
    public PlayerId? PlayerId => _client?.PlayerId;

    private void RaisePingUpdated(int ping) => OnPingUpdated?.Invoke(ping);
}
