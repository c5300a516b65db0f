// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using BraviLor.Api.Idents;
using BraviLor.Api.Multiplayer.Client;
using BraviLor.Api.Multiplayer.Protocol;
using BraviLor.Api.Multiplayer.Protocol.Enums;
using BraviLor.Api.Multiplayer.RPC;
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
/// The client's connection to the relay server at host and port. This stand-in is not connected:
/// it measures no ping and drops what it is asked to send; the handlers it is given are kept for
/// the messages a connection would bring.
/// </summary>
public class RelayClient : IRelayClient, IRpcClient
{
    private readonly string _host;
    private readonly int _port;
    private readonly ILogger _logger;
    private readonly Dictionary<RelayMessageCode, Action<ServerEventHeader, NetDataReader>?> _serverHandlers = [];

    public RelayClient(string host, int port, RelayConnectionOptions options, NetworkSessionStats stats,
        RpcOffsetProvider offsets, Func<CancellationToken, Task> delay, ILogger logger, bool noDisconnect)
    {
        _host = host;
        _port = port;
        _logger = logger;
    }

    /// <summary>Never raised while not connected, so no subscriber is kept.</summary>
    public event Action<int>? OnPingUpdated
    {
        add { }
        remove { }
    }

    /// <summary>Starts connecting; this stand-in has no transport, so it stays unconnected.</summary>
    public void Connect() => _logger.LogInformation("Relay {Host}:{Port}: no transport, not connecting", _host, _port);

    public void Disconnect()
    {
    }

    /// <summary>Asks the server to put this client in the area; unanswered while unconnected.</summary>
    public void JoinArea(AreaId area) => _logger.LogDebug("Not connected; join of {Area} not sent", area);

    public void LeaveArea()
    {
    }

    public void SendMessage(RelayMessage message)
        => _logger.LogDebug("Not connected to {Host}:{Port}; message {Code} dropped", _host, _port, message.Code);

    public void AddServerRpcMessageHandler(RelayMessageCode code, Action<ServerEventHeader, NetDataReader> handler)
        => _serverHandlers[code] = _serverHandlers.GetValueOrDefault(code) + handler;

    public void RemoveServerRpcMessageHandler(RelayMessageCode code, Action<ServerEventHeader, NetDataReader> handler)
        => _serverHandlers[code] = _serverHandlers.GetValueOrDefault(code) - handler;
}
