// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using System.Net;
using BraviLor.Api.Async;
using BraviLor.Api.Idents;
using BraviLor.Api.Multiplayer.Client;
using BraviLor.Api.Multiplayer.Protocol;
using BraviLor.Api.Multiplayer.Protocol.Enums;
using BraviLor.Api.Multiplayer.RPC;
using BraviLor.SDK.Client.Relay.State;
using LiteNetLib;
using LiteNetLib.Utils;
using Microsoft.Extensions.Logging;

namespace BraviLor.SDK.Client.Relay;

/// <summary>How a client introduces itself to the relay.</summary>
public sealed class RelayConnectionOptions
{
    public ConnectionTicket Ticket { get; init; }
}

/// <summary>The figures of one session with the relay: its id, the round trip it starts from and how often it is measured.</summary>
public class NetworkSessionStats(string sessionId, int ping, int pingIntervalMilliseconds)
{
    public string SessionId { get; } = sessionId;

    public int Ping { get; } = ping;

    public int PingIntervalMilliseconds { get; } = pingIntervalMilliseconds;
}

/// <summary>
/// The client's connection to the relay server at host and port, over LiteNetLib on loopback (the
/// wire format is in RelayWire.cs). It does nothing on threads of its own: it is polled on the
/// world's thread each frame from the receive step (through <see cref="HotSwappableRelayClient"/>),
/// where server events reach their handlers and the rest goes to the replication.
/// </summary>
public class RelayClient : IRelayClient, IRpcClient
{
    private readonly string _host;
    private readonly int _port;
    private readonly RelayConnectionOptions _options;
    private readonly ILogger _logger;
    private readonly bool _noDisconnect;
    private readonly NetManager _net;
    private readonly Dictionary<RelayMessageCode, Action<ServerEventHeader, NetDataReader>?> _serverHandlers = [];
    private readonly Dictionary<RelayMessageCode, Action<CustomRelayEventHeader, NetDataReader>?> _clientHandlers = [];
    private NetPeer? _server;

    /// <remarks>
    /// Codes come in the messages ready-made (the offsets were assigned at start), and the
    /// connection is polled each frame rather than paced by a loop of its own, so
    /// <paramref name="offsets"/> and <paramref name="delay"/> are not used. With
    /// <paramref name="noDisconnect"/> neither side drops the other for silence.
    /// </remarks>
    public RelayClient(string host, int port, RelayConnectionOptions options, NetworkSessionStats stats,
        RpcOffsetProvider offsets, Func<CancellationToken, Task> delay, ILogger logger, bool noDisconnect)
    {
        _host = host;
        _port = port;
        _options = options;
        _logger = logger;
        _noDisconnect = noDisconnect;
        Scheduler = new Scheduler(logger);
        var listener = new EventBasedNetListener();
        listener.PeerConnectedEvent += _ => _logger.LogInformation("Relay {Host}:{Port}: connected", _host, _port);
        listener.PeerDisconnectedEvent += (_, info) => OnDisconnected(info);
        listener.NetworkReceiveEvent += (_, reader, _, _) => Receive(reader);
        listener.NetworkLatencyUpdateEvent += (_, latency) => OnPingUpdated?.Invoke(latency);
        _net = new NetManager(listener) { IPv6Enabled = false, AutoRecycle = true, ChannelsCount = RelayWire.Channels, PingInterval = stats.PingIntervalMilliseconds };
        if (noDisconnect)
            _net.DisconnectTimeout = int.MaxValue;
    }

    public event Action<int>? OnPingUpdated;

    /// <summary>Work queued for this connection; it runs each time the connection is polled.</summary>
    public Scheduler Scheduler { get; }

    public ReadOnlyMemory<CellId>? RequestedActiveCells { get; private set; }

    internal ClientReplication? Replication { get; set; }

    /// <summary>Takes the networked events the relay delivers, read past the op.</summary>
    internal Action<NetDataReader>? EventReceiver { get; set; }

    public PlayerId? PlayerId => Replication?.PlayerId;

    internal bool IsConnected => _server is { ConnectionState: ConnectionState.Connected };

    /// <summary>Starts connecting with the ticket; the session starts with the relay's welcome.</summary>
    public void Connect()
    {
        _net.Start(IPAddress.Loopback, IPAddress.IPv6Loopback, 0);
        var request = new NetDataWriter();
        request.Put(_options.Ticket.ToString());
        request.Put(_noDisconnect);
        _server = _net.Connect(_host, _port, request);
        _logger.LogInformation("Relay {Host}:{Port}: connecting with ticket {Ticket}", _host, _port, _options.Ticket);
    }

    /// <summary>
    /// Ends the connection from this side. That raises no <c>OnDisconnected</c>, which reports the
    /// relay ending the session, but the session's replicated entities go.
    /// </summary>
    public void Disconnect()
    {
        _net.Stop();
        _server = null;
        RequestedActiveCells = null;
        Replication?.ForgetAll();
    }

    public void JoinArea(AreaId area)
    {
        var packet = RelayWire.Packet(RelayOp.JoinArea);
        packet.Put(area.ToString());
        Send(packet);
    }

    public void LeaveArea() => Send(RelayWire.Packet(RelayOp.LeaveArea));

    /// <summary>Pending until the relay grants the cells.</summary>
    public void RequestSetActiveCells(IEnumerable<CellId> cells)
    {
        var requested = cells.ToArray();
        RequestedActiveCells = requested;
        var packet = RelayWire.Packet(RelayOp.SetActiveCells);
        packet.Put((ushort)requested.Length);
        foreach (var cell in requested)
            packet.Put(cell.RawValue);
        Send(packet);
    }

    public void SendMessage(RelayMessage message)
    {
        var packet = RelayWire.Packet(message.Routing == MessageRouting.Server ? RelayOp.ServerRpc : RelayOp.ClientRpc);
        packet.Put((ushort)message.Code);
        packet.Put(message.Writer.Data, 0, message.Writer.Length);
        Send(packet, message.DeliveryMethod, message.Channel);
    }

    public void AddServerRpcMessageHandler(RelayMessageCode code, Action<ServerEventHeader, NetDataReader> handler)
        => _serverHandlers[code] = _serverHandlers.GetValueOrDefault(code) + handler;

    public void RemoveServerRpcMessageHandler(RelayMessageCode code, Action<ServerEventHeader, NetDataReader> handler)
        => _serverHandlers[code] = _serverHandlers.GetValueOrDefault(code) - handler;

    public void AddClientRpcMessageHandler(RelayMessageCode code, Action<CustomRelayEventHeader, NetDataReader> handler)
        => _clientHandlers[code] = _clientHandlers.GetValueOrDefault(code) + handler;

    public void RemoveClientRpcMessageHandler(RelayMessageCode code, Action<CustomRelayEventHeader, NetDataReader> handler)
        => _clientHandlers[code] = _clientHandlers.GetValueOrDefault(code) - handler;

    /// <summary>While not connected the packet is dropped.</summary>
    internal void Send(NetDataWriter packet, DeliveryMethod method = DeliveryMethod.ReliableOrdered, byte channel = 0)
    {
        if (IsConnected)
            _server!.Send(packet, channel, method);
        else
            _logger.LogDebug("Relay {Host}:{Port}: not connected; {Op} dropped", _host, _port, (RelayOp)packet.Data[0]);
    }

    internal void Poll()
    {
        _net.PollEvents();
        Scheduler.RunPending();
    }

    private void Receive(NetPacketReader reader)
    {
        var op = (RelayOp)reader.GetByte();
        switch (op)
        {
            case RelayOp.ServerRpc:
                var code = (RelayMessageCode)reader.GetUShort();
                if (_serverHandlers.GetValueOrDefault(code) is { } handler)
                    handler(new ServerEventHeader(code), reader);
                else
                    _logger.LogDebug("Relay: no handler for server event {Code}", code);
                break;
            case RelayOp.NetworkedEvent:
                EventReceiver?.Invoke(reader);
                break;
            case RelayOp.ClientRpc:
                var header = new CustomRelayEventHeader((RelayMessageCode)reader.GetUShort(), new PlayerId(reader.GetUInt()));
                if (_clientHandlers.GetValueOrDefault(header.EventCode) is { } clientHandler)
                    clientHandler(header, reader);
                else
                    _logger.LogDebug("Relay: no handler for client message {Code} from player {Player}", header.EventCode, header.Sender.RawValue);
                break;
            default:
                if (op == RelayOp.ActiveCells)
                    RequestedActiveCells = null;
                Replication?.Receive(op, reader);
                break;
        }
    }

    /// <summary>The relay's reason comes in the disconnect's data; silence or an unreachable relay reads as a timeout.</summary>
    private void OnDisconnected(DisconnectInfo info)
    {
        if (info.Reason == DisconnectReason.DisconnectPeerCalled)
            return;
        _server = null;
        RequestedActiveCells = null;
        var reason = info.AdditionalData.AvailableBytes > 0 ? (DisconnectedReason)info.AdditionalData.GetByte() : DisconnectedReason.Timeout;
        _logger.LogWarning("Relay {Host}:{Port}: disconnected ({Why}): {Reason}", _host, _port, info.Reason, reason);
        Replication?.Disconnected(reason);
    }
}
