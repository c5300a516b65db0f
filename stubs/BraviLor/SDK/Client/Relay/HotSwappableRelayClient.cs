// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using BraviLor.Api.Async;
using BraviLor.Api.Idents;
using BraviLor.Api.Multiplayer.Client;
using BraviLor.Api.Multiplayer.ECS.Systems;
using BraviLor.Api.Multiplayer.Protocol;
using BraviLor.Api.Multiplayer.Protocol.Enums;
using BraviLor.Api.Multiplayer.RPC;
using LiteNetLib.Utils;

namespace BraviLor.SDK.Client.Relay;

/// <summary>
/// The relay client the mod holds for its whole life, whichever connection is behind it. Work meant
/// for the relay goes through <see cref="Scheduler"/>, which is the receive step's, so it runs on the
/// world's thread rather than in the caller's callback. Handlers added before a connection is
/// attached are kept and moved to each connection attached.
/// </summary>
public class HotSwappableRelayClient(ReceiveSystem receiveSystem) : IRelayClient, IRpcClient
{
    private readonly List<(RelayMessageCode Code, Action<ServerEventHeader, NetDataReader> Handler)> _serverHandlers = [];
    private RelayClient? _client;

    public Scheduler Scheduler => receiveSystem.Scheduler;

    public event Action<int>? OnPingUpdated;

    /// <summary>Puts <paramref name="client"/> behind this one in place of the previous connection.</summary>
    public void Attach(RelayClient client)
    {
        if (_client != null)
        {
            foreach (var (code, handler) in _serverHandlers)
                _client.RemoveServerRpcMessageHandler(code, handler);
            _client.OnPingUpdated -= RaisePingUpdated;
        }

        _client = client;
        foreach (var (code, handler) in _serverHandlers)
            client.AddServerRpcMessageHandler(code, handler);
        client.OnPingUpdated += RaisePingUpdated;
    }

    public void Connect() => _client?.Connect();

    public void Disconnect() => _client?.Disconnect();

    public void JoinArea(AreaId area) => _client?.JoinArea(area);

    public void LeaveArea() => _client?.LeaveArea();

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

    private void RaisePingUpdated(int ping) => OnPingUpdated?.Invoke(ping);
}
