/*
 * Sets up the mod's dependency-injection container and then connects the resolved services to the
 * native side. Init registers the loggers, launch and mod data, the ECS stores, relay networking,
 * mapping policies, state objects, CEF browser services, UI widgets and the mod loader, and
 * finishes by locating mods. BindNative then passes each field of a native binding struct to the
 * matching resolved service or ECS system. GetManagedBinding returns the managed-side bindings of
 * areas, mapping, cell discovery and three form-materialization systems. Every property resolves
 * from the container on each read, so Init has to run before any of them is used.
 */
using System;
using System.IO;
using DryIoc;
using Friflo.Engine.ECS;
using Friflo.Engine.ECS.Systems;
using Microsoft.Extensions.Logging;
using OblivionMpCSharpMod.ECS.Components;
using OblivionMpCSharpMod.ECS.Managers;
using OblivionMpCSharpMod.ECS.Registry;
using OblivionMpCSharpMod.ECS.Systems;
using OblivionMpCSharpMod.Input;
using OblivionMpCSharpMod.Interop.Systems;
using OblivionMpCSharpMod.Logging;
using OblivionMpCSharpMod.State;
using OblivionMpCSharpMod.UI;
using OblivionMpCSharpMod.Mappings;
using BraviLor.Api.Attributes;
using BraviLor.Api.DI;
using BraviLor.Api.Multiplayer.Client;
using BraviLor.Api.Multiplayer.ECS.Jobs;
using BraviLor.Api.Multiplayer.ECS.Managers;
using BraviLor.Api.Multiplayer.ECS.Registry;
using BraviLor.Api.Multiplayer.ECS.Systems;
using BraviLor.Api.Multiplayer.RPC;
using BraviLor.Api.Multiplayer.Serialization;
using BraviLor.Api.State;
using BraviLor.Api;
using BraviLor.Api.ECS.Components;
using BraviLor.Api.ECS.Managers;
using BraviLor.Api.ECS.Registry;
using BraviLor.Api.Helpers;
using BraviLor.Api.Mapping;
using BraviLor.Api.Mapping.Data;
using BraviLor.Api.Mapping.Events;
using BraviLor.Api.Mapping.Policies.Data;
using BraviLor.Api.Mapping.Policies.Event;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Api.Multiplayer.ECS.Registry;
using BraviLor.Api.ECS.Worlds;
using BraviLor.Cef;
using BraviLor.Cef.Content;
using BraviLor.Cef.Messaging;
using BraviLor.Cef.Rpc;
using BraviLor.Modloader;
using BraviLor.Relay.Common.Oblivion.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Registry;
using BraviLor.SDK;
using BraviLor.SDK.Client;
using BraviLor.SDK.Client.Relay;
using BraviLor.SDK.Client.Relay.Host;
using BraviLor.SDK.Client.Relay.Mapping.Policies;
using BraviLor.SDK.Client.Relay.State;
using BraviLor.SDK.Entities;

namespace OblivionMpCSharpMod;

/// <summary>
/// The static Instance is the only object of this class created here. Each public property is a
/// live Container.Resolve call, not a cached field, so whether two reads return the same object
/// depends on how that type is reused in the container.
/// </summary>
internal sealed class DI : DependencyContainerBase
{
    internal static DI Instance { get; } = new();

    /// <summary>
    /// LoggerFactory and Logger resolve the ILoggerFactory and ILogger instances that Init
    /// registers before anything else. Reading them before those RegisterInstance calls would find
    /// nothing to resolve.
    /// </summary>
    public ILoggerFactory LoggerFactory => Container.Resolve<ILoggerFactory>();
    public ILogger Logger => Container.Resolve<ILogger>();
    public NetworkSessionStats NetStats => Container.Resolve<NetworkSessionStats>();
    public Store World => Container.Resolve<Store>();
    /// <summary>
    /// Both delete-impl properties resolve the concrete types that Init registers under their own
    /// type, so BindNative can hand them native bindings. The same types are also registered under
    /// IEntityDeleteImpl.
    /// </summary>
    public LocalAnimationComponent.NativeEntityDeleteImpl LocalAnimationComponentDeleteImpl => Container.Resolve<LocalAnimationComponent.NativeEntityDeleteImpl>();
    public BraviLor.Api.ECS.Components.MappingComponentExtensions.NativeEntityDeleteImpl MappingComponentDeleteImpl => Container.Resolve<BraviLor.Api.ECS.Components.MappingComponentExtensions.NativeEntityDeleteImpl>();
    public EntityDeleteManager DeleteManager => Container.Resolve<EntityDeleteManager>();
    public ClientEcsUpdateLoop EcsLoop => Container.Resolve<ClientEcsUpdateLoop>();
    public DataSideChannel SideChannel => Container.Resolve<DataSideChannel>();
    public IMappedEventManager MappedEventManager => Container.Resolve<IMappedEventManager>();
    /// <summary>
    /// RelayClient resolves the concrete HotSwappableRelayClient, which works because RegisterMany
    /// for that type includes the type itself among its service types.
    /// </summary>
    public HotSwappableRelayClient RelayClient => Container.Resolve<HotSwappableRelayClient>();
    public NativeClientState OblivionClientState => Container.Resolve<NativeClientState>();
    public CellDiscoveryManager CellDiscovery => Container.Resolve<CellDiscoveryManager>();
    public OblivionMpNetworkedEntityState NetworkedEntityState => Container.Resolve<OblivionMpNetworkedEntityState>();
    
    public INativeComponentRegistry NativeComponentRegistry => Container.Resolve<INativeComponentRegistry>();
    public OblivionMpPawnState OblivionMpPawnState => Container.Resolve<OblivionMpPawnState>();
    public OblivionMpAreaState OblivionMpAreaState => Container.Resolve<OblivionMpAreaState>();
    public OblivionMpEntityActorState EntityActorState => Container.Resolve<OblivionMpEntityActorState>();
    public NativeHudControl HudControl => Container.Resolve<NativeHudControl>();
    public NativeCharacterCreatorControl CharacterCreatorControl => Container.Resolve<NativeCharacterCreatorControl>();
    public NativeMarkerControl MarkerControl => Container.Resolve<NativeMarkerControl>();
    public NativeSleepWaitControl SleepWaitControl => Container.Resolve<NativeSleepWaitControl>();
    public ConnectionManager Connection => Container.Resolve<ConnectionManager>();
    public PingIndicatorWidget PingIndicatorWidget => Container.Resolve<PingIndicatorWidget>();
    public ModVersionWidget ModVersionWidget => Container.Resolve<ModVersionWidget>();
    public InfoMessageWidget InfoMessageWidget => Container.Resolve<InfoMessageWidget>();
    public GameMessageWidget GameMessageWidget => Container.Resolve<GameMessageWidget>();
    public LobbyStatusWidget LobbyStatusWidget => Container.Resolve<LobbyStatusWidget>();
    public AreaManager AreaManager => Container.Resolve<AreaManager>();
    public TesUeRegistry TesUeRegistry => Container.Resolve<TesUeRegistry>();
    public NetworkIdRegistry NetworkIdRegistry => Container.Resolve<NetworkIdRegistry>();
    public DynamicFormRegistry DynamicFormRegistry => Container.Resolve<DynamicFormRegistry>();
    public DynamicFormSessionReset DynamicFormSessionReset => Container.Resolve<DynamicFormSessionReset>();
    public OblivionInputHandler OblivionInputHandler => Container.Resolve<OblivionInputHandler>();
    public CefHost Cef => Container.Resolve<CefHost>();
    public CellMasterRotationService CellMasterRotationService => Container.Resolve<CellMasterRotationService>();
    public ClientOblivionMpArchetypeRegistration OblivionArchetypes => Container.Resolve<ClientOblivionMpArchetypeRegistration>();
    public NativeOblivionMpArchetypeRegistration NativeOblivionArchetypes => Container.Resolve<NativeOblivionMpArchetypeRegistration>();
    /// <summary>
    /// Resolves the interface only, because ComponentFieldMappingRegistry is registered solely
    /// under the interfaces it implements.
    /// </summary>
    public IComponentFieldMappingRegistry MappedField => Container.Resolve<IComponentFieldMappingRegistry>();
    public ModLoader ModLoader => Container.Resolve<ModLoader>();

    /// <summary>
    /// Only registers services, apart from the logger setup at the start and mod discovery at the
    /// end; nothing is bound to native code until BindNative. modDirectory feeds both ModData and
    /// the PathSettings used by the mod locator.
    /// </summary>
    public void Init(string modDirectory, AppConfig config)
    {
        base.Init();
        // All log output goes through one InteropLoggerProvider, and the single logger created
        // from it uses the category name "C#".
        var factory = Microsoft.Extensions.Logging.LoggerFactory.Create(builder => builder.AddProvider(new InteropLoggerProvider()));
        var logger = factory.CreateLogger("C#");
        
        Container.RegisterInstance(factory);
        Container.RegisterInstance(logger);
        
        // Logger resolves from the container, so this call works only because the logger was
        // registered on the line above.
        Logger.LogDebug("Initializing DI...");
        
        // LaunchParameters is built with the logger and then registered, so that the ModData built
        // next can take the same instance.
        var launchParameters = new LaunchParameters(logger);
        Container.RegisterInstance(launchParameters);
        
        Container.RegisterInstance(new ModData(modDirectory, config, launchParameters));
        
        Container.Register<EntityStore>();
        // RegisterMany exposes Store under the service types DryIoc picks for it, and the World
        // property resolves Store through one of them.
        Container.RegisterMany<Store>();
        
        this.RegisterBraviLorSdk();
        
        Container.Register<RpcOffsetProvider>();
        
        // Runs for every object the container resolves. Only RpcBase instances get the relay
        // client, serializer, RPC entities and the ReceiveSystem scheduler set as properties.
        // Resolving any RpcBase therefore also resolves ReceiveSystem.
        Container.RegisterInitializer<object>((obj, s) => {
            if (obj is RpcBase rpcBase) {
                rpcBase.RelayClient = s.Resolve<IRpcClient>();
                rpcBase.Serializer = s.Resolve<IRelaySerializer>();
                rpcBase.RpcEntities = s.Resolve<RpcEntities>();
                rpcBase.Scheduler = s.Resolve<ReceiveSystem>().Scheduler;
            }
        });
        
        // Each of the three delete implementations is registered twice: once under its own type,
        // which the properties and BindNative use, and once under IEntityDeleteImpl, alongside the
        // other two.
        Container.Register<DisposableEntityDeleteImpl>();
        Container.RegisterReused<IEntityDeleteImpl, DisposableEntityDeleteImpl>();
        
        Container.Register<LocalAnimationComponent.NativeEntityDeleteImpl>();
        Container.RegisterReused<IEntityDeleteImpl, LocalAnimationComponent.NativeEntityDeleteImpl>();
        
        Container.Register<BraviLor.Api.ECS.Components.MappingComponentExtensions.NativeEntityDeleteImpl>();
        Container.RegisterReused<IEntityDeleteImpl, BraviLor.Api.ECS.Components.MappingComponentExtensions.NativeEntityDeleteImpl>();
        
        Container.Register<EntityDeleteManager>();
        
        // A single fixed NetworkSessionStats instance, built from the empty-GUID string and the
        // two numbers shown. NetStats returns this object.
        Container.RegisterInstance(new NetworkSessionStats(Guid.Empty.ToString(), 0, 1000));
        
        // Each scope (area, player, world, cell) pairs an Oblivion registration with its matching
        // registry, and each is registered under the BraviLor.Api interface.
        Container.Register<BraviLor.Api.ECS.Registry.IAreaComponentRegistration, OblivionAreaRegistration>();
        Container.Register<BraviLor.Api.ECS.Registry.IAreaComponentRegistry, AreaComponentRegistry>();
        
        Container.Register<BraviLor.Api.ECS.Registry.IPlayerComponentRegistration, OblivionPlayerRegistration>();
        Container.Register<BraviLor.Api.ECS.Registry.IPlayerComponentRegistry, PlayerComponentRegistry>();
        
        Container.Register<BraviLor.Api.ECS.Registry.IWorldComponentRegistration, OblivionWorldRegistration>();
        Container.Register<BraviLor.Api.ECS.Registry.IWorldComponentRegistry, WorldComponentRegistry>();
        
        Container.Register<BraviLor.Api.ECS.Registry.ICellComponentRegistration, OblivionCellRegistration>();
        Container.Register<BraviLor.Api.ECS.Registry.ICellComponentRegistry, CellComponentRegistry>();
        
        // Four implementations are registered under the same INativeComponentRegistration service.
        // DryIoc keeps every one of them, so they can all be resolved together as a collection.
        Container.Register<INativeComponentRegistration, DefaultNativeComponentRegistration>();
        Container.Register<INativeComponentRegistration, OblivionNativeRegistration>();
        Container.Register<INativeComponentRegistration, LocalOblivionNativeRegistration>();
        Container.Register<INativeComponentRegistration, OblivionEventsRegistration>();
        Container.Register<INativeComponentRegistry, NativeComponentRegistry>();
        
        // The four default archetype registrations and the client Oblivion one are registered
        // under all their service types. NativeOblivionMpArchetypeRegistration is registered only
        // under its own type, which is what the NativeOblivionArchetypes property resolves.
        Container.RegisterMany<BraviLor.Api.Multiplayer.ECS.Archetypes.DefaultAreaArchetypeRegistration>();
        Container.RegisterMany<BraviLor.Api.Multiplayer.ECS.Archetypes.DefaultPlayerArchetypeRegistration>();
        Container.RegisterMany<BraviLor.Api.Multiplayer.ECS.Archetypes.DefaultCellArchetypeRegistration>();
        Container.RegisterMany<BraviLor.Api.Multiplayer.ECS.Archetypes.DefaultWorldArchetypeRegistration>();
        
        Container.RegisterMany<ClientOblivionMpArchetypeRegistration>();
        Container.Register<NativeOblivionMpArchetypeRegistration>();
        
        Container.Register<IRelaySerializerRegistration, DefaultRelaySerializerRegistration>();
        Container.Register<IRelaySerializer, RelaySerializer>();
        
        // Three data-policy factories and two event-policy factories. The policy directory
        // initializer below pulls all of them in through ResolveMany.
        Container.Register<IMappingDataPolicyFactory, OwnershipDataPolicyFactory>();
        Container.Register<IMappingDataPolicyFactory, ServerAuthoritativeDataPolicyFactory>();
        Container.Register<IMappingDataPolicyFactory, BraviLor.Api.Mapping.Policies.Data.Common.PropagationDataPolicyFactory>();
        Container.Register<IMappingEventPolicyFactory, OwnershipEventPolicyFactory>();
        Container.Register<IMappingEventPolicyFactory, BraviLor.Api.Mapping.Policies.Event.Common.AlwaysPropagatesEventPolicyFactory>();
        // Only interface service types are kept, so NativeMappingPolicyDirectory is reachable
        // through IMappingPolicyDirectory but not through its concrete or base class.
        // GetManagedBinding resolves the interface and casts it back.
        Container.RegisterMany<NativeMappingPolicyDirectory>(serviceTypeCondition: type => type.IsInterface);
        // Runs each time an IMappingPolicyDirectory is resolved. It casts the instance to
        // MappingPolicyDirectory, so the registered implementation has to derive from that class.
        // It then registers every data factory and every event factory from above as a default.
        Container.RegisterInitializer<IMappingPolicyDirectory>((iface, s) => {
            var directory = (MappingPolicyDirectory)iface;
            foreach (var factory in s.ResolveMany<IMappingDataPolicyFactory>()) {
                directory.RegisterDefaultData(factory);
            }
            foreach (var factory in s.ResolveMany<IMappingEventPolicyFactory>()) {
                directory.RegisterDefaultEvent(factory);
            }
        });
        
        // MappedEntityManager is registered as generic over nint, the native-sized integer type.
        Container.Register<IMappedEntityManager<nint>, MappedEntityManager<nint>>();
        // Exposes the ReceiveSystem's Scheduler as a service of its own, resolved through
        // ReceiveSystem each time it is requested.
        Container.RegisterDelegate(s => s.Resolve<ReceiveSystem>().Scheduler);
        // MappedEventManager resolves IMappedEventManager, and GetManagedBinding casts the result
        // back to NativeMappedEventManager. That cast holds only while this registration is the
        // one that provides the interface.
        Container.RegisterMany<NativeMappedEventManager>();
        
        Container.Register<OblivionMappingPolicyDirectory>();
        
        Container.RegisterMany<ComponentFieldMappingRegistry>(serviceTypeCondition: type => type.IsInterface);
        Container.Register<BraviLor.Api.Helpers.DataSideChannel>();
        
        Container.RegisterMany<HotSwappableRelayClient>();
        Container.Register<BraviLor.Api.Multiplayer.ECS.Managers.NetworkedEntityManager>();
        // NetworkedEntityManager is registered under its own type and also under
        // INetworkedEntityManager.
        Container.RegisterReused<BraviLor.Api.Multiplayer.ECS.Managers.INetworkedEntityManager, BraviLor.Api.Multiplayer.ECS.Managers.NetworkedEntityManager>();
        
        Container.Register<RelayClientService>();
        Container.Register<ReceiveSystem>();
        Container.Register<ClientEcsUpdateLoop>();
        
        Container.RegisterMany<BraviLor.SDK.Client.Relay.ConflictResolution.ClientNetworkTime>();
        
        // Server-side settings are registered as one instance built by
        // ServerSideSettings.Client().
        Container.RegisterInstance(ServerSideSettings.Client());
        // Three networked-component registrations share one service type, and
        // NetworkedComponentRegistry is registered as the registry interface.
        Container.Register<INetworkedComponentRegistration, DefaultNetworkedComponentRegistration>();
        Container.Register<INetworkedComponentRegistration, OblivionNetworkedComponentRegistration>();
        Container.Register<INetworkedComponentRegistration, BraviLor.SDK.Client.ReplicatedShapeRegistration>();
        Container.Register<INetworkedComponentRegistry, NetworkedComponentRegistry>();
        
        Container.Register<INetworkedComponentJobRegistration, DefaultNetworkedComponentJobRegistration>();
        Container.Register<NetworkedComponentJobRegistry>();
        
        Container.Register<ClientState>();
        Container.Register<NativeClientState>();
        Container.Register<OblivionMpNetworkedEntityState>();
        Container.Register<NetworkedOwnershipManager>();
        Container.Register<ClientOwnershipManager>();
        Container.Register<ClientNetworkedEntityState>();
        // ClientNetworkedEntityState is registered under its own type and also under
        // IClientEntityManager.
        Container.RegisterReused<IClientEntityManager, ClientNetworkedEntityState>();
        
        Container.Register<OblivionMpPlayerState>();
        Container.Register<OblivionMpPawnState>();
        Container.Register<OblivionMpAreaState>();
        Container.Register<ConnectionManager>();
        Container.Register<OblivionMpEntityActorState>();
        Container.Register<NativeHudControl>();
        Container.Register<NativeCharacterCreatorControl>();
        Container.Register<NativeMarkerControl>();
        Container.Register<NativeSleepWaitControl>();
        
        Container.Register<OblivionMpEventBus>();
        Container.Register<ArchetypeEventRouter>();
        
        // The interpolation settings are one instance created here with default construction.
        // OblivionInterpolationRegistration is the interpolation registration.
        Container.RegisterInstance(new OblivionMpCSharpMod.Interpolation.InterpolationSettings());
        Container.Register<IInterpolationRegistration, OblivionInterpolationRegistration>();
        Container.Register<InterpolationSystemRegistry>();
        
        Container.Register<NativeComponentLogger>();
        
        Container.Register<TesUeRegistry>();
        Container.Register<NetworkIdRegistry>();
        Container.Register<DynamicFormRegistry>();
        Container.Register<DynamicFormSessionReset>();
        
        Container.Register<OblivionInputHandler>();
        Container.Register<CefContentSettings>();
        // The CEF-Glue settings are a singleton whose mode is fixed to CefGlueMode.SubprocessSelf.
        Container.RegisterDelegate(static _ => new CefGlueSettings(CefGlueMode.SubprocessSelf), Reuse.Singleton);
        // CefHost is built by a delegate so its PageMessageSink can wrap the dispatcher's
        // CefUiDeliver member. PageMessageDispatcher is registered further down, which works
        // because the container resolves registrations only when the delegate runs, not when it is
        // registered.
        Container.RegisterDelegate(static r => new CefHost(
            r.Resolve<CefContentSettings>(),
            r.Resolve<CefGlueSettings>(),
            new PageMessageSink(r.Resolve<PageMessageDispatcher>().CefUiDeliver)),
            Reuse.Singleton);
        Container.Register<PageMessageCallbackRegistry>(Reuse.Singleton);
        Container.Register<PageMessageDispatcher>(Reuse.Singleton);
        Container.RegisterDelegate(static r => new CefConfiguration(
            r.Resolve<PageMessageCallbackRegistry>(),
            r.Resolve<CefContentSettings>()),
            Reuse.Singleton);
        // IPageMessageTransport resolves the same singleton CefHost, so the transport and the Cef
        // property share one host.
        Container.RegisterDelegate<IPageMessageTransport>(static r => r.Resolve<CefHost>(), Reuse.Singleton);
        Container.Register<PageMessaging>(Reuse.Singleton);
        Container.Register<CefMessagingStartup>();
        // The queue, RPC handler registry, message pump and binder are registered as explicit
        // singletons. The services registered after them use whatever reuse the container defaults
        // to.
        Container.Register<GameThreadQueue>(Reuse.Singleton);
        Container.Register<CefRpcHandlerRegistry>(Reuse.Singleton);
        Container.Register<CefMessagePump>(Reuse.Singleton);
        Container.Register<CefRpcBinder>(Reuse.Singleton);
        Container.Register<CellMasterRotationService>();
        Container.Register<OblivionMpSynchronizer>();
        Container.Register<OblivionMpLevelTransitionConnectionController>();
        Container.Register<RpcHandlers>();
        Container.Register<CellDiscoveryManager>();
        Container.Register<PingIndicatorWidget>();
        Container.Register<PingWidgetUpdater>();
        Container.Register<ModVersionWidget>();
        Container.Register<InfoMessageWidget>();
        Container.Register<GameMessageWidget>();
        Container.Register<DisconnectBannerCoordinator>();
        Container.Register<RebirthPromptCoordinator>();
        Container.Register<LobbyStatusWidget>();
        Container.Register<LobbyStatusCoordinator>();
        Container.Register<AreaManager>();
        
        // ModLoader is registered here and resolved by the ModLoader property.
        Container.Register<BraviLor.Modloader.ModLoader>();

        // Mod discovery runs now, during Init. LocateMods is called once and its result is
        // registered as a fixed instance, so mods that appear later are not in it.
        var settings = new PathSettings(modDirectory);
        var locator = new ModLocator(settings, logger);
        Container.RegisterInstance(locator);
        Container.RegisterInstance(locator.LocateMods());
        Container.RegisterInstance(settings);
        
        Logger.LogDebug("DI initialized.");
    }

    /// <summary>
    /// Binds one ECS system, looked up in World by type, to its native binding. TNativeBinding must
    /// be unmanaged, so each binding is a plain value struct.
    /// </summary>
    private void BindSystem<TSystem, TNativeBinding>(TNativeBinding nativeBinding) 
        where TSystem : BaseSystem, INativeBindable<TNativeBinding>
        where TNativeBinding : unmanaged
    {
        // A system missing from the world is logged at debug level and skipped; BindNative carries
        // on with the remaining systems.
        if (!World.TryGetSystem<TSystem>(out var system))
        {
            Logger.LogDebug("System {} not found in world.", typeof(TSystem).Name);
            return;
        }
        system.BindNative(nativeBinding);
    }

    /// <summary>
    /// Registers the "schemecheck" folder only if every step finds something, and returns silently
    /// otherwise. For example, with the runtime library at dir/lib.dll, it looks for
    /// dir/testpages/bravilor-mod and registers that folder only if it exists.
    /// </summary>
    private void RegisterSchemeSmokeTest()
    {
        var runtimeLibraryPath = Cef.RuntimeLibraryPath;
        if (runtimeLibraryPath is null) return;
        var pagesDir = Path.GetDirectoryName(runtimeLibraryPath);
        if (pagesDir is null) return;
        var folder = Path.Combine(pagesDir, "testpages", "bravilor-mod");
        if (!Directory.Exists(folder)) return;
        Cef.RegisterFolder("schemecheck", folder);
        Logger.LogInformation(
            "[Cef] bravilor://schemecheck/ serves the CEF module's test pages.");
    }

    /// <summary>
    /// Hands each part of one native binding struct to its managed counterpart. Resolving each
    /// property here may be the first time that object is constructed.
    /// </summary>
    public void BindNative(NativeBinding binding)
    {
        // Validates the binding before any service receives a piece of it.
        binding.EnsureValid();

        // The CEF host is bound first. The scheme folder is registered right after it, and that
        // step reads the host's RuntimeLibraryPath.
        Cef.BindNative(binding.Cef);
        RegisterSchemeSmokeTest();

        EntityActorState.BindNative(binding.EntityActorState);
        HudControl.BindNative(binding.HudControl);
        CharacterCreatorControl.BindNative(binding.CharacterCreatorControl);
        MarkerControl.BindNative(binding.MarkerControl);
        SleepWaitControl.BindNative(binding.SleepWaitControl);
        OblivionClientState.BindNative(binding.OblivionClientState);
        CellDiscovery.BindNative(binding.CellDiscovery);
        TesUeRegistry.BindNative(binding.TesUeRegistry);
        NetworkIdRegistry.BindNative(binding.NetworkIdRegistry);
        OblivionInputHandler.BindNative(binding.OblivionInputHandler);
        DynamicFormSessionReset.BindNative(binding.GameFlowControl);
        // The rotation service is registered between the native bindings. It takes no binding of
        // its own.
        CellMasterRotationService.Register();
        NativeOblivionArchetypes.BindNative(binding.NativeOblivionArchetypes);
        
        // Each sync and materialization system receives its own field of the binding. For the last
        // three systems the field names differ from the system names.
        BindSystem<TransformSyncSystem, TransformSyncSystem.NativeBinding>(binding.TransformSyncSystem);
        BindSystem<AnimationSyncSystem, AnimationSyncSystem.NativeBinding>(binding.AnimationSyncSystem);
        BindSystem<AppearanceSyncSystem, AppearanceSyncSystem.NativeBinding>(binding.AppearanceSyncSystem);
        BindSystem<CharacterIdentitySyncSystem, CharacterIdentitySyncSystem.NativeBinding>(binding.CharacterIdentitySyncSystem);
        BindSystem<EquipmentSyncSystem, EquipmentSyncSystem.NativeBinding>(binding.EquipmentSyncSystem);
        BindSystem<VitalsSyncSystem, VitalsSyncSystem.NativeBinding>(binding.VitalsSyncSystem);
        BindSystem<AiSyncSystem, AiSyncSystem.NativeBinding>(binding.AiSyncSystem);
        BindSystem<PlayerActivitySyncSystem, PlayerActivitySyncSystem.NativeBinding>(binding.PlayerActivitySyncSystem);
        BindSystem<AttributesSyncSystem, AttributesSyncSystem.NativeBinding>(binding.AttributesSyncSystem);
        BindSystem<ParentCellSyncSystem, ParentCellSyncSystem.NativeBinding>(binding.ParentCellSyncSystem);
        BindSystem<QuiverSyncSystem, QuiverSyncSystem.NativeBinding>(binding.QuiverSyncSystem);
        BindSystem<DroppedItemExtraDataSyncSystem, DroppedItemExtraDataSyncSystem.NativeBinding>(binding.DroppedItemExtraDataSyncSystem);
        BindSystem<ContainerItemsSyncSystem, ContainerItemsSyncSystem.NativeBinding>(binding.ContainerItemsSyncSystem);
        BindSystem<FloraSyncSystem, FloraSyncSystem.NativeBinding>(binding.FloraSyncSystem);
        BindSystem<LockSyncSystem, LockSyncSystem.NativeBinding>(binding.LockSyncSystem);
        BindSystem<DoorSyncSystem, DoorSyncSystem.NativeBinding>(binding.DoorSyncSystem);
        BindSystem<AlchemyFormMaterializationSystem, AlchemyFormMaterializationSystem.NativeBinding>(binding.AlchemyFormMaterializationSystem);
        BindSystem<SpellFormMaterializationSystem, SpellFormMaterializationSystem.NativeBinding>(binding.SpellFormMaterializationSystem);
        BindSystem<LocalPlayerCharacterAlchemyFormSyncSystem, LocalPlayerCharacterAlchemyFormSyncSystem.NativeBinding>(binding.LocalPlayerCharacterAlchemyFormSyncSystem);
        BindSystem<LocalPlayerCharacterSpellFormSyncSystem, LocalPlayerCharacterSpellFormSyncSystem.NativeBinding>(binding.LocalPlayerCharacterSpellFormSyncSystem);
        BindSystem<EnchantedItemFormMaterializationSystem, EnchantedItemFormMaterializationSystem.NativeBinding>(binding.EnchantedItemFormMaterializationSystem);
        BindSystem<LocalPlayerCharacterEnchantedItemFormSyncSystem, LocalPlayerCharacterEnchantedItemFormSyncSystem.NativeBinding>(binding.LocalPlayerCharacterEnchantedItemFormSyncSystem);
        BindSystem<TimeSyncSystem, TimeSyncSystem.NativeBinding>(binding.TimeSyncSystem);
        BindSystem<WeatherSyncSystem, WeatherSyncSystem.NativeBinding>(binding.WeatherSyncSystem);
        BindSystem<JournalSyncSystem, JournalSyncSystem.NativeBinding>(binding.JournalSyncSystem);
        BindSystem<WorldStateSyncSystem, WorldStateSyncSystem.NativeBinding>(binding.WorldStateSyncSystem);
        BindSystem<DialogueSyncSystem, DialogueSyncSystem.NativeBinding>(binding.DialogueSyncSystem);
        BindSystem<SpokenTopicsSyncSystem, SpokenTopicsSyncSystem.NativeBinding>(binding.SpokenTopicsSyncSystem);
        BindSystem<DifficultySyncSystem, DifficultySyncSystem.NativeBinding>(binding.DifficultySyncSystem);
        BindSystem<ScriptPolicySyncSystem, ScriptPolicySyncSystem.NativeBinding>(binding.ScriptPolicySyncSystem);
        BindSystem<ScriptPolicyDefaultSyncSystem, ScriptPolicyDefaultSyncSystem.NativeBinding>(binding.ScriptPolicyDefaultSyncSystem);
        BindSystem<SequenceSyncSystem, SequenceSyncSystem.NativeBinding>(binding.SequenceSyncSystem);
        BindSystem<ScriptVariablesSyncSystem, ScriptVariablesSyncSystem.NativeBinding>(binding.ScriptVariablesSyncSystem);
        BindSystem<LinkedPathPointsSyncSystem, LinkedPathPointsSyncSystem.NativeBinding>(binding.LinkedPathPointsSyncSystem);
        BindSystem<PresenceSyncSystem, PresenceSyncSystem.NativeBinding>(binding.PresenceSyncSystem);
        BindSystem<PlacementSyncSystem, PlacementSyncSystem.NativeBinding>(binding.PlacementSyncSystem);
        BindSystem<VisibilityUpdateSystem, VisibilityUpdateSystem.NativeBinding>(binding.VisibilityUpdateSystem);
        BindSystem<PuppetMirrorSystem, PuppetMirrorSystem.NativeBinding>(binding.PuppetMirrorSystem);
        BindSystem<MarkerOcclusionSystem, MarkerOcclusionSystem.NativeBinding>(binding.MarkerOcclusionSystem);
        BindSystem<NpcSimulationOwnershipSystem, NpcSimulationOwnershipSystem.NativeBinding>(binding.NpcSimulation);
        BindSystem<SessionScalingSystem, SessionScalingSystem.NativeBinding>(binding.Scaling);
        BindSystem<SummonRequestSystem, SummonRequestSystem.NativeBinding>(binding.Summon);
        
        // The delete implementations and widgets are bound last, through the concrete-type
        // properties.
        LocalAnimationComponentDeleteImpl.BindNative(binding.LocalAnimationComponentDeleteImpl);
        MappingComponentDeleteImpl.BindNative(binding.MappingComponentDeleteImpl);
        PingIndicatorWidget.BindNative(binding.PingIndicatorWidget);
        ModVersionWidget.BindNative(binding.ModVersionWidget);
        InfoMessageWidget.BindNative(binding.InfoMessageWidget);
        GameMessageWidget.BindNative(binding.GameMessageWidget);
        LobbyStatusWidget.BindNative(binding.LobbyStatusWidget);
        AreaManager.BindNative(binding.AreaManager);
    }

    /// <summary>
    /// Builds the managed-to-native binding from the resolved services. It casts MappedEventManager
    /// and the resolved IMappingPolicyDirectory to their native implementations. The three
    /// materialization systems are fetched with GetSystem, not through the TryGetSystem path that
    /// BindSystem uses, so there is no skip-and-log fallback here.
    /// </summary>
    public ManagedBinding GetManagedBinding()
    {
        return new ManagedBinding
        {
            Area = AreaManager.GetManagedBinding(),
            NativeMappedEventManager = ((NativeMappedEventManager)MappedEventManager).GetManagedBinding(),
            NativeMappingPolicyDirectory = ((NativeMappingPolicyDirectory)Container.Resolve<IMappingPolicyDirectory>()).GetManagedBinding(),
            OblivionMpAreaState = OblivionMpAreaState.GetManagedBinding(),
            CellDiscovery = CellDiscovery.GetManagedBinding(),
            AlchemyFormMaterializationSystem = World.GetSystem<AlchemyFormMaterializationSystem>().GetManagedBinding(),
            SpellFormMaterializationSystem = World.GetSystem<SpellFormMaterializationSystem>().GetManagedBinding(),
            EnchantedItemFormMaterializationSystem = World.GetSystem<EnchantedItemFormMaterializationSystem>().GetManagedBinding(),
        };
    }
}
