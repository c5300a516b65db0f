using BraviLor.Api.ECS.Worlds;
using BraviLor.Api.Idents;
using BraviLor.Api.Mapping;
using BraviLor.Api.Mapping.Data;
using BraviLor.Api.Multiplayer.Client;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Api.Multiplayer.ECS.Managers;
using BraviLor.Api.Multiplayer.ECS.Systems;
using BraviLor.Api.Multiplayer.ECS.Values;
using BraviLor.Api.Multiplayer.Protocol;
using BraviLor.Api.Multiplayer.Protocol.Enums;
using BraviLor.Api.Multiplayer.RPC;
using LiteNetLib.Utils;
using Microsoft.Extensions.Logging.Abstractions;
using OblivionMP.SDK.Common;
using OblivionMpCSharpMod.RPC;
using OblivionMpCSharpMod.State;
using BraviLor.SDK.Client.Relay.Mapping.Policies;
using BraviLor.Native.Container;
using BraviLor.SDK.Client.Relay.State;
using Friflo.Engine.ECS;
using Friflo.Engine.ECS.Systems;
using OblivionMpCSharpMod.ECS.Components;
using OblivionMpCSharpMod.ECS.Registry;

namespace OblivionMpCSharpMod.Tests.Systems;

/// <summary>
/// The pieces the synchronizer hands its sync systems, over one world, with this client connected
/// as <see cref="Local"/> and the game in a gameplay level.
/// </summary>
internal sealed class SyncWorld
{
    public static readonly PlayerId Local = new(1);
    public static readonly PlayerId Other = new(2);

    public Store World { get; } = new([]);
    public SystemRoot Root { get; }
    public ClientState ClientState { get; } = new();
    public OblivionMpEventBus EventBus { get; } = new();
    public NetworkedEntityManager NetManager { get; }
    public ClientOwnershipManager Ownership { get; }
    public ComponentFieldMappingRegistry MappedField { get; }
    public DynamicFormRegistry Forms { get; }

    public SyncWorld()
    {
        Root = new SystemRoot(World);
        Relay = new TestRelay(Receive);
        NetManager = new NetworkedEntityManager(World);
        Ownership = new ClientOwnershipManager(ClientState, NetManager);
        var policies = new MappingPolicyDirectory();
        policies.RegisterDefaultData(new OwnershipDataPolicyFactory(Ownership));
        MappedField = new ComponentFieldMappingRegistry(policies);
        Forms = new DynamicFormRegistry(World, NetManager);
        ClientState.SetConnected(Local, World.CreateEntity());
        EventBus.TryInvokeBeginPlayGameplayLevel(new NativeString256("Tamriel"));
    }

    /// <summary>
    /// The relay the systems queue their sends on; its queue runs when <see cref="Receive"/> does,
    /// which a test adds after the systems so a frame's sends leave in that frame.
    /// </summary>
    public ReceiveSystem Receive { get; } = new(NullLogger.Instance);
    public TestRelay Relay { get; }

    /// <summary>What reached the server, by verb, with the payload to read.</summary>
    public List<(ushort Verb, NetDataReader Payload)> SentToServer { get; } = [];

    public void Update() => Root.Update(new UpdateTick(0.016f));

    /// <summary>The RPC handlers, sending to <see cref="SentToServer"/>.</summary>
    public RpcHandlers Rpc(OblivionMpEntityActorState actors) => new(actors, NullLogger.Instance)
    {
        RelayClient = new ServerRecorder(SentToServer),
        Scheduler = Receive.Scheduler,
    };

    /// <summary>The relay as the systems see it: its queue, and the active cells asked for.</summary>
    internal sealed class TestRelay(ReceiveSystem receive) : IRelayClient
    {
        public event Action<int>? OnPingUpdated;

        public BraviLor.Api.Async.Scheduler Scheduler => receive.Scheduler;

        public PlayerId? PlayerId => null;

        /// <summary>Pending until the test answers by setting the client state's active cells and clearing it.</summary>
        public ReadOnlyMemory<CellId>? RequestedActiveCells { get; set; }

        public void RequestSetActiveCells(IEnumerable<CellId> cells) => RequestedActiveCells = cells.ToArray();
    }

    private sealed class ServerRecorder(List<(ushort Verb, NetDataReader Payload)> sent) : IRpcClient
    {
        public void SendMessage(RelayMessage message)
            => sent.Add(((ushort)((ushort)message.Code - ServerRpcManifest.Offset), new NetDataReader(message.Writer.CopyData())));

        public void AddServerRpcMessageHandler(RelayMessageCode code, Action<ServerEventHeader, NetDataReader> handler) { }

        public void RemoveServerRpcMessageHandler(RelayMessageCode code, Action<ServerEventHeader, NetDataReader> handler) { }

        public void AddClientRpcMessageHandler(RelayMessageCode code, Action<CustomRelayEventHeader, NetDataReader> handler) { }

        public void RemoveClientRpcMessageHandler(RelayMessageCode code, Action<CustomRelayEventHeader, NetDataReader> handler) { }

        public PlayerId? PlayerId => null;
    }

    /// <summary>A networked entity with its metadata.</summary>
    public Entity Networked(ulong netId, PlayerId owner)
    {
        var entity = World.CreateEntity();
        entity.Set(new MetadataComponent { NetId = new NetworkId(netId), Owner = owner });
        return entity;
    }

    /// <summary>A form entity made at run time, known here as <paramref name="localFormId"/> (0: not yet).</summary>
    public NetworkId FormEntity(ulong netId, uint localFormId)
    {
        Networked(netId, Other).Set(new LocalDynamicFormComponent(localFormId));
        return new NetworkId(netId);
    }
}
