// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using BraviLor.Api.DI;
using BraviLor.Api.Multiplayer.Client;
using BraviLor.Api.Multiplayer.ECS;
using BraviLor.Api.Multiplayer.ECS.Jobs;
using BraviLor.Api.Multiplayer.ECS.Managers;
using BraviLor.Api.Multiplayer.ECS.Registry;
using BraviLor.Api.Multiplayer.ECS.Systems;
using BraviLor.SDK.Client.Relay.ConflictResolution;
using Friflo.Engine.ECS;
using Friflo.Engine.ECS.Systems;
using Microsoft.Extensions.Logging;

namespace BraviLor.SDK.Client.Relay.State.Synchronizers;

/// <summary>
/// The base of a game's synchronizer: the game adds its sync systems to <see cref="SyncSystemGroup"/>,
/// which joins the world's update when the scope starts, and reacts to owner changes in
/// <see cref="OnOwnershipChanged"/>.
/// </summary>
public abstract class ClientNetworkedStateSynchronizer : IHostedService
{
    private readonly ClientEcsUpdateLoop _ecsLoop;

    /// <summary>
    /// The other arguments are the replication services a synchronizer works with. Owner changes
    /// are applied in the receive step, which reports each to <see cref="OnOwnershipChanged"/>.
    /// </summary>
    protected ClientNetworkedStateSynchronizer(
        INetworkedEntityManager netManager,
        IClientNetworkTime netTime,
        ClientState state,
        NetworkedComponentJobRegistry netJobRegistry,
        INetworkedComponentRegistry netComponentRegistry,
        IRelayClient relayClient,
        ReceiveSystem receiveSystem,
        ClientEcsUpdateLoop ecsLoop,
        ClientOwnershipManager clientOwnership,
        PredictionDeltaHooks predictionHooks,
        ILogger logger)
    {
        _ecsLoop = ecsLoop;
        receiveSystem.OwnershipChanged += OnOwnershipChanged;
    }

    protected SystemGroup SyncSystemGroup { get; } = new();

    public void OnScopeStart() => _ecsLoop.World.SystemRoot.Add(SyncSystemGroup);

    /// <summary>Called when the owner of a networked entity changes.</summary>
    protected virtual void OnOwnershipChanged(Entity entity)
    {
    }
}
