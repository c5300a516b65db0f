// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using BraviLor.Api.Async;
using BraviLor.Api.Multiplayer.Client;
using BraviLor.Api.Multiplayer.ECS.Systems;

namespace BraviLor.SDK.Client.Relay;

/// <summary>
/// The relay client the mod holds for its whole life, whichever connection is behind it. Work meant
/// for the relay goes through <see cref="Scheduler"/>, which is the receive step's, so it runs on the
/// world's thread rather than in the caller's callback.
/// </summary>
public class HotSwappableRelayClient(ReceiveSystem receiveSystem) : IRelayClient
{
    public Scheduler Scheduler => receiveSystem.Scheduler;

    public event Action<int>? OnPingUpdated;
}
