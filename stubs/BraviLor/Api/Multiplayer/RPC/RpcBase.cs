// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using BraviLor.Api.Async;
using BraviLor.Api.DI;
using BraviLor.Api.Idents;
using BraviLor.Api.Multiplayer.Protocol;
using BraviLor.Api.Multiplayer.Protocol.Enums;
using BraviLor.Api.Multiplayer.Serialization;
using LiteNetLib.Utils;

namespace BraviLor.Api.Multiplayer.RPC;

/// <summary>The side of the relay client that RPC handlers use.</summary>
public interface IRpcClient
{
    /// <summary>Sends the message as it is; a client that is not connected drops it.</summary>
    void SendMessage(RelayMessage message);

    void AddServerRpcMessageHandler(RelayMessageCode code, Action<ServerEventHeader, NetDataReader> handler);

    void RemoveServerRpcMessageHandler(RelayMessageCode code, Action<ServerEventHeader, NetDataReader> handler);

    /// <summary>Handles the messages another client of the area sent with this code.</summary>
    void AddClientRpcMessageHandler(RelayMessageCode code, Action<CustomRelayEventHeader, NetDataReader> handler);

    void RemoveClientRpcMessageHandler(RelayMessageCode code, Action<CustomRelayEventHeader, NetDataReader> handler);

    /// <summary>This client's id on the relay; null until the relay welcomes it, and again once disconnected.</summary>
    PlayerId? PlayerId { get; }
}

/// <summary>The entities RPC handlers name in their payloads; the framework registers it for them.</summary>
public sealed class RpcEntities
{
}

/// <summary>
/// The base of a class that sends and handles RPC messages. The container sets the services below
/// when it makes the handler; the handler subscribes when the scope starts and lets go when the
/// container disposes it.
/// </summary>
public abstract class RpcBase : IHostedService, IDisposable
{
    public IRpcClient RelayClient { get; set; }

    public IRelaySerializer Serializer { get; set; }

    public RpcEntities RpcEntities { get; set; }

    public Scheduler Scheduler { get; set; }

    public virtual void OnScopeStart() => InitRpc();

    public void Dispose() => DeInitRpc();

    protected abstract void InitRpc();

    protected abstract void DeInitRpc();

    /// <summary>Handlers are called on the network's thread; game state is touched only from the queued work.</summary>
    protected void RunOnGameThread(Action work) => Scheduler.Schedule(static (_, work) => work(), work);
}
