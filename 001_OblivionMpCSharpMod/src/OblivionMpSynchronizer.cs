/*
 * Sets up the client-side synchronizer for the Oblivion session. The constructor forwards the core
 * networking services to ClientNetworkedStateSynchronizer and fills SyncSystemGroup with the mod's
 * systems, handing each the shared event bus, logger, ownership manager, registries and state
 * objects it needs. The group is built once, in a fixed order, so the sequence of Add calls is the
 * order the systems hold in the group. After construction, the only behaviour added here is
 * OnOwnershipChanged, which copies a new owner into an entity's area scope and tells the
 * AreaManager.
 */
using Friflo.Engine.ECS;
using Friflo.Engine.ECS.Systems;
using OblivionMpCSharpMod.ECS.Managers;
using OblivionMpCSharpMod.ECS.Registry;
using OblivionMpCSharpMod.ECS.Systems;
using BraviLor.Api.ECS.Worlds;
using BraviLor.Api.Mapping.Data;
using BraviLor.Api.Mapping.Events;
using BraviLor.Api.Multiplayer.ECS.Jobs;
using BraviLor.Api.Multiplayer.ECS.Managers;
using BraviLor.Api.Multiplayer.ECS.Registry;
using BraviLor.Api.Multiplayer.ECS.Systems;
using BraviLor.Api.Multiplayer.Client;
using BraviLor.SDK.Client;
using BraviLor.SDK.Client.Relay;
using BraviLor.SDK.Client.Relay.ConflictResolution;
using BraviLor.SDK.Client.Relay.State;
using BraviLor.SDK.Client.Relay.State.Synchronizers;
using Microsoft.Extensions.Logging;
using OblivionMpCSharpMod.State;
using BraviLor.Api.Multiplayer.ECS.Components;
using System.Numerics;


namespace OblivionMpCSharpMod;

internal partial class OblivionMpSynchronizer : ClientNetworkedStateSynchronizer
{
    /// <summary>
    /// Stored only for OnOwnershipChanged. Every other constructor argument is used while building
    /// the systems and is not kept by this class.
    /// </summary>
    private readonly AreaManager _areaManager;

    /// <summary>
    /// Only part of the arguments go to the base constructor. The rest, such as player and actor
    /// state, registries, cell discovery, rpc handlers and the HUD, are handed to the systems built
    /// below.
    /// </summary>
    public OblivionMpSynchronizer(
        ClientState state,
        ClientOblivionMpArchetypeRegistration oblivionArchetype,
        State.OblivionMpPlayerState playerState,
        State.OblivionMpEntityActorState entityActorState,
        OblivionMpEventBus eventBus,
        IClientNetworkTime netTime,
        INetworkedEntityManager netManager,
        ClientOwnershipManager clientOwnership,
        InterpolationSystemRegistry interpSystemRegistry,
        NetworkedComponentJobRegistry netJobRegistry,
        INetworkedComponentRegistry netComponentRegistry,
        IRelayClient relayClient,
        ReceiveSystem receiveSystem,
        ClientEcsUpdateLoop ecsLoop,
        ILogger logger,
        ClientNetworkedEntityState netEntity,
        BraviLor.Api.ECS.Worlds.Store world,
        IComponentFieldMappingRegistry mappedField,
        DynamicFormRegistry dynamicFormRegistry,
        OblivionMpCSharpMod.ECS.Registry.TesUeRegistry tesUeRegistry,
        CellDiscoveryManager cellDiscovery,
        RpcHandlers rpc,
        IMappedEventManager eventManager,
        BraviLor.Api.Multiplayer.ECS.PredictionDeltaHooks predictionHooks,
        AreaManager areaManager,
        NativeHudControl hud) : base(netManager, netTime, state, netJobRegistry, netComponentRegistry, relayClient, receiveSystem, ecsLoop, clientOwnership, predictionHooks, logger)
    {
        _areaManager = areaManager;
        
        // Binding the local main character is added before the system that syncs it, so the bind
        // step comes first in the group.
        SyncSystemGroup.Add(new OblivionMpCSharpMod.ECS.Systems.BindLocalMainCharacterSystem(state, entityActorState, playerState, eventBus, netComponentRegistry, eventManager, logger));
        SyncSystemGroup.Add(new OblivionMpCSharpMod.ECS.Systems.SyncLocalMainCharacterEntitySystem(state, entityActorState, playerState, eventBus, logger));
        SyncSystemGroup.Add(new AppearanceSyncSystem(eventBus, logger));
        SyncSystemGroup.Add(new CharacterIdentitySyncSystem(eventBus, logger));
        // The local player's alchemy, spell and enchanted item form sync systems come before the
        // three materialization systems. All three receive the same world, netEntity, playerState
        // and archetype registration.
        SyncSystemGroup.Add(new OblivionMpCSharpMod.ECS.Systems.LocalPlayerCharacterAlchemyFormSyncSystem(eventBus, world, netEntity, playerState, oblivionArchetype, logger));
        SyncSystemGroup.Add(new OblivionMpCSharpMod.ECS.Systems.LocalPlayerCharacterSpellFormSyncSystem(eventBus, world, netEntity, playerState, oblivionArchetype, logger));
        SyncSystemGroup.Add(new OblivionMpCSharpMod.ECS.Systems.LocalPlayerCharacterEnchantedItemFormSyncSystem(eventBus, world, netEntity, playerState, oblivionArchetype, logger));
        SyncSystemGroup.Add(new AlchemyFormMaterializationSystem(eventBus, logger));
        SyncSystemGroup.Add(new SpellFormMaterializationSystem(eventBus, logger));
        SyncSystemGroup.Add(new EnchantedItemFormMaterializationSystem(eventBus, logger));
        SyncSystemGroup.Add(new EquipmentSyncSystem(eventBus, mappedField, dynamicFormRegistry, logger));
        // Interpolation arrives as a whole system group from the registry. It is nested here as a
        // single child, between equipment sync and transform sync.
        SyncSystemGroup.Add(interpSystemRegistry.CreateSystemGroup());
        SyncSystemGroup.Add(new TransformSyncSystem(eventBus, logger));
        SyncSystemGroup.Add(new AnimationSyncSystem(eventBus, logger));
        SyncSystemGroup.Add(new VitalsSyncSystem(eventBus, logger));
        SyncSystemGroup.Add(new PlayerActivitySyncSystem(eventBus, logger));
        SyncSystemGroup.Add(new AttributesSyncSystem(eventBus, logger));
        SyncSystemGroup.Add(new QuiverSyncSystem(eventBus, logger));
        // Created ahead of time because ParentCellSyncSystem and ActiveCellTrackingSystem both
        // take this same instance. It is added to the group itself only later, after
        // VisibilityUpdateSystem.
        var localPlayerCellTracking = new LocalPlayerCellTrackingSystem(eventBus, clientOwnership, relayClient, state, logger);
        SyncSystemGroup.Add(new ParentCellSyncSystem(eventBus, logger, localPlayerCellTracking));
        SyncSystemGroup.Add(new TimeSyncSystem(eventBus, logger));
        SyncSystemGroup.Add(new WeatherSyncSystem(eventBus, logger));
        SyncSystemGroup.Add(new JournalSyncSystem(eventBus, logger));
        SyncSystemGroup.Add(new WorldStateSyncSystem(eventBus, logger));
        // The only system given the HUD control.
        SyncSystemGroup.Add(new LoadOrderCheckSystem(eventBus, hud, logger));
        SyncSystemGroup.Add(new DialogueSyncSystem(eventBus, logger));
        SyncSystemGroup.Add(new SpokenTopicsSyncSystem(eventBus, logger));
        // These three take only the logger, with no event bus.
        SyncSystemGroup.Add(new DifficultySyncSystem(logger));
        SyncSystemGroup.Add(new ScriptPolicySyncSystem(logger));
        SyncSystemGroup.Add(new ScriptPolicyDefaultSyncSystem(logger));
        // Gets the ownership manager and the world, but no logger or event bus.
        SyncSystemGroup.Add(new SessionScalingSystem(clientOwnership, world));
        SyncSystemGroup.Add(new VisibilityUpdateSystem(eventBus, logger));
        SyncSystemGroup.Add(localPlayerCellTracking);
        SyncSystemGroup.Add(
            new ActiveCellTrackingSystem(
                eventBus,
                clientOwnership,
                entityActorState,
                localPlayerCellTracking,
                dynamicFormRegistry,
                tesUeRegistry,
                logger));
        // Built with no arguments, so they depend on nothing passed to this constructor.
        SyncSystemGroup.Add(new PuppetMirrorSystem());
        SyncSystemGroup.Add(new MarkerOcclusionSystem());
        SyncSystemGroup.Add(new NicknameNativeSyncSystem());
        SyncSystemGroup.Add(new DroppedItemExtraDataSyncSystem(eventBus, dynamicFormRegistry, logger));
        SyncSystemGroup.Add(new ContainerItemsSyncSystem(eventBus, dynamicFormRegistry, logger));
        SyncSystemGroup.Add(new FloraSyncSystem(eventBus, logger));
        SyncSystemGroup.Add(new LockSyncSystem(eventBus, logger));
        SyncSystemGroup.Add(new DoorSyncSystem(eventBus, logger));
        SyncSystemGroup.Add(new SequenceSyncSystem(eventBus, logger));
        SyncSystemGroup.Add(new ScriptVariablesSyncSystem(eventBus, logger));
        SyncSystemGroup.Add(new LinkedPathPointsSyncSystem(eventBus, logger));
        SyncSystemGroup.Add(new PresenceSyncSystem(eventBus, logger));
        SyncSystemGroup.Add(new PlacementSyncSystem(eventBus, logger));
        // Takes the widest set of shared services, including cell discovery, the form registries
        // and the archetype registration.
        SyncSystemGroup.Add(new CellActorSyncSystem(eventBus, logger, tesUeRegistry, entityActorState, dynamicFormRegistry, cellDiscovery, clientOwnership, oblivionArchetype, world));
        // NPC simulation ownership and, below, summon requests are the only systems here given rpc
        // handlers and the relay client.
        SyncSystemGroup.Add(new NpcSimulationOwnershipSystem(clientOwnership, eventBus, world, rpc, relayClient, state, tesUeRegistry, entityActorState));
        SyncSystemGroup.Add(new AiSyncSystem(eventBus, mappedField, netManager, world, logger));
        SyncSystemGroup.Add(new SummonRequestSystem(state, clientOwnership, eventBus, entityActorState, world, rpc, relayClient));
    }

    /// <summary>
    /// Runs when an entity's owner changes. It only acts on entities that carry an area scope.
    /// </summary>
    protected override void OnOwnershipChanged(Entity entity)
    {
        if (!entity.HasComponent<BraviLor.Api.Multiplayer.ECS.Components.AreaScopeComponent>())
            return;
        
        // Friflo's GetComponent returns a reference, so this assignment writes the owner from
        // MetadataComponent straight into the stored AreaScopeComponent.
        entity.GetComponent<BraviLor.Api.Multiplayer.ECS.Components.AreaScopeComponent>()
            .MasterClient = entity.GetComponent<MetadataComponent>().Owner;
        // Notified only after MasterClient is written, so the area manager sees the new master
        // when it reacts.
        _areaManager.NotifyMasterChanged();
    }
}
