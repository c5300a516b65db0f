/*
 * Defines the two flat structs exchanged with the game in one step. NativeBinding carries one
 * native block per mod-side receiver, and ManagedBinding carries the mod's blocks going the other
 * way. Both use sequential layout, so each field's offset is fixed by every field declared before
 * it. NativeBinding also carries the checks a [DeriveNativeBinding] struct exposes: IsValid gives
 * a single yes or no over all blocks, while EnsureValid walks the same blocks and passes each a
 * dotted path so a failure can say where the null pointer sits. A block added to the struct must
 * be added to both checks as well, or it is never verified.
 */
using System.Runtime.InteropServices;
using BraviLor.Api.Attributes;
using BraviLor.Api.ECS.Components;
using BraviLor.Api.Mapping;
using BraviLor.Api.Mapping.Events;
using BraviLor.Cef;
using OblivionMpCSharpMod.ECS.Components;
using OblivionMpCSharpMod.ECS.Managers;
using OblivionMpCSharpMod.ECS.Registry;
using OblivionMpCSharpMod.ECS.Systems;
using OblivionMpCSharpMod.Input;
using OblivionMpCSharpMod.State;
using OblivionMpCSharpMod.UI;

namespace OblivionMpCSharpMod;

/// <summary>
/// Everything the game hands the mod at once, one block per receiver, in the order
/// <see cref="DI.BindNative"/> hands them out.
/// </summary>
[DeriveNativeBinding]
[StructLayout(LayoutKind.Sequential)]
internal partial struct NativeBinding
{
    /// <summary>
    /// First field, at offset zero. With sequential layout, adding, removing or reordering any
    /// field here moves the offset of every block after it, so this order must stay in step with
    /// whatever fills the struct.
    /// </summary>
    public CefHost.NativeBinding Cef;
    public OblivionMpEntityActorState.NativeBinding EntityActorState;
    public NativeHudControl.NativeBinding HudControl;
    public NativeCharacterCreatorControl.NativeBinding CharacterCreatorControl;
    public NativeMarkerControl.NativeBinding MarkerControl;
    public NativeSleepWaitControl.NativeBinding SleepWaitControl;
    /// <summary>
    /// The field name differs from its type (NativeClientState). EnsureValid builds its path from
    /// field names, so an error here reads "NativeBinding.OblivionClientState..." and not the
    /// type's name.
    /// </summary>
    public NativeClientState.NativeBinding OblivionClientState;
    public CellDiscoveryManager.NativeBinding CellDiscovery;
    public TesUeRegistry.NativeBinding TesUeRegistry;
    public NetworkIdRegistry.NativeBinding NetworkIdRegistry;
    public OblivionInputHandler.NativeBinding OblivionInputHandler;
    /// <summary>
    /// The type is DynamicFormSessionReset, but the error path uses the field name, e.g.
    /// "NativeBinding.GameFlowControl", so search for the field when tracing a message.
    /// </summary>
    public DynamicFormSessionReset.NativeBinding GameFlowControl;
    /// <summary>
    /// Same case as above: errors for this block read "NativeBinding.NativeOblivionArchetypes",
    /// although the type is NativeOblivionMpArchetypeRegistration.
    /// </summary>
    public NativeOblivionMpArchetypeRegistration.NativeBinding NativeOblivionArchetypes;
    public TransformSyncSystem.NativeBinding TransformSyncSystem;
    public AnimationSyncSystem.NativeBinding AnimationSyncSystem;
    public AppearanceSyncSystem.NativeBinding AppearanceSyncSystem;
    public CharacterIdentitySyncSystem.NativeBinding CharacterIdentitySyncSystem;
    public EquipmentSyncSystem.NativeBinding EquipmentSyncSystem;
    public VitalsSyncSystem.NativeBinding VitalsSyncSystem;
    public AiSyncSystem.NativeBinding AiSyncSystem;
    public PlayerActivitySyncSystem.NativeBinding PlayerActivitySyncSystem;
    public AttributesSyncSystem.NativeBinding AttributesSyncSystem;
    public ParentCellSyncSystem.NativeBinding ParentCellSyncSystem;
    public QuiverSyncSystem.NativeBinding QuiverSyncSystem;
    public DroppedItemExtraDataSyncSystem.NativeBinding DroppedItemExtraDataSyncSystem;
    public ContainerItemsSyncSystem.NativeBinding ContainerItemsSyncSystem;
    public FloraSyncSystem.NativeBinding FloraSyncSystem;
    public LockSyncSystem.NativeBinding LockSyncSystem;
    public DoorSyncSystem.NativeBinding DoorSyncSystem;
    public AlchemyFormMaterializationSystem.NativeBinding AlchemyFormMaterializationSystem;
    public SpellFormMaterializationSystem.NativeBinding SpellFormMaterializationSystem;
    public LocalPlayerCharacterAlchemyFormSyncSystem.NativeBinding LocalPlayerCharacterAlchemyFormSyncSystem;
    public LocalPlayerCharacterSpellFormSyncSystem.NativeBinding LocalPlayerCharacterSpellFormSyncSystem;
    public EnchantedItemFormMaterializationSystem.NativeBinding EnchantedItemFormMaterializationSystem;
    public LocalPlayerCharacterEnchantedItemFormSyncSystem.NativeBinding LocalPlayerCharacterEnchantedItemFormSyncSystem;
    public TimeSyncSystem.NativeBinding TimeSyncSystem;
    public WeatherSyncSystem.NativeBinding WeatherSyncSystem;
    public JournalSyncSystem.NativeBinding JournalSyncSystem;
    public WorldStateSyncSystem.NativeBinding WorldStateSyncSystem;
    public DialogueSyncSystem.NativeBinding DialogueSyncSystem;
    public SpokenTopicsSyncSystem.NativeBinding SpokenTopicsSyncSystem;
    public DifficultySyncSystem.NativeBinding DifficultySyncSystem;
    public ScriptPolicySyncSystem.NativeBinding ScriptPolicySyncSystem;
    public ScriptPolicyDefaultSyncSystem.NativeBinding ScriptPolicyDefaultSyncSystem;
    public SequenceSyncSystem.NativeBinding SequenceSyncSystem;
    public ScriptVariablesSyncSystem.NativeBinding ScriptVariablesSyncSystem;
    public LinkedPathPointsSyncSystem.NativeBinding LinkedPathPointsSyncSystem;
    public PresenceSyncSystem.NativeBinding PresenceSyncSystem;
    public PlacementSyncSystem.NativeBinding PlacementSyncSystem;
    public VisibilityUpdateSystem.NativeBinding VisibilityUpdateSystem;
    public PuppetMirrorSystem.NativeBinding PuppetMirrorSystem;
    public MarkerOcclusionSystem.NativeBinding MarkerOcclusionSystem;
    /// <summary>
    /// NpcSimulation, Scaling and Summon are shorter than their types' names. A message naming
    /// "NativeBinding.Scaling" points to SessionScalingSystem's block, and the other two work the
    /// same way.
    /// </summary>
    public NpcSimulationOwnershipSystem.NativeBinding NpcSimulation;
    public SessionScalingSystem.NativeBinding Scaling;
    public SummonRequestSystem.NativeBinding Summon;
    /// <summary>
    /// These two blocks belong to the nested NativeEntityDeleteImpl types inside each component
    /// class, not to the component types themselves. They still take a slot in the layout like any
    /// system block.
    /// </summary>
    public LocalAnimationComponent.NativeEntityDeleteImpl.NativeBinding LocalAnimationComponentDeleteImpl;
    public MappingComponentExtensions.NativeEntityDeleteImpl.NativeBinding MappingComponentDeleteImpl;
    public PingIndicatorWidget.NativeBinding PingIndicatorWidget;
    public ModVersionWidget.NativeBinding ModVersionWidget;
    public InfoMessageWidget.NativeBinding InfoMessageWidget;
    public GameMessageWidget.NativeBinding GameMessageWidget;
    public LobbyStatusWidget.NativeBinding LobbyStatusWidget;
    /// <summary>
    /// Last block. A new block appended after it must also be appended to IsValid and to
    /// EnsureValid(string), keeping the same order as this list.
    /// </summary>
    public AreaManager.NativeBinding AreaManager;

    // The generated half of the [DeriveNativeBinding] struct, written by hand.

    public bool IsValid =>
        Cef.IsValid
        && EntityActorState.IsValid
        && HudControl.IsValid
        && CharacterCreatorControl.IsValid
        && MarkerControl.IsValid
        && SleepWaitControl.IsValid
        && OblivionClientState.IsValid
        && CellDiscovery.IsValid
        && TesUeRegistry.IsValid
        && NetworkIdRegistry.IsValid
        && OblivionInputHandler.IsValid
        && GameFlowControl.IsValid
        && NativeOblivionArchetypes.IsValid
        && TransformSyncSystem.IsValid
        && AnimationSyncSystem.IsValid
        && AppearanceSyncSystem.IsValid
        && CharacterIdentitySyncSystem.IsValid
        && EquipmentSyncSystem.IsValid
        && VitalsSyncSystem.IsValid
        && AiSyncSystem.IsValid
        && PlayerActivitySyncSystem.IsValid
        && AttributesSyncSystem.IsValid
        && ParentCellSyncSystem.IsValid
        && QuiverSyncSystem.IsValid
        && DroppedItemExtraDataSyncSystem.IsValid
        && ContainerItemsSyncSystem.IsValid
        && FloraSyncSystem.IsValid
        && LockSyncSystem.IsValid
        && DoorSyncSystem.IsValid
        && AlchemyFormMaterializationSystem.IsValid
        && SpellFormMaterializationSystem.IsValid
        && LocalPlayerCharacterAlchemyFormSyncSystem.IsValid
        && LocalPlayerCharacterSpellFormSyncSystem.IsValid
        && EnchantedItemFormMaterializationSystem.IsValid
        && LocalPlayerCharacterEnchantedItemFormSyncSystem.IsValid
        && TimeSyncSystem.IsValid
        && WeatherSyncSystem.IsValid
        && JournalSyncSystem.IsValid
        && WorldStateSyncSystem.IsValid
        && DialogueSyncSystem.IsValid
        && SpokenTopicsSyncSystem.IsValid
        && DifficultySyncSystem.IsValid
        && ScriptPolicySyncSystem.IsValid
        && ScriptPolicyDefaultSyncSystem.IsValid
        && SequenceSyncSystem.IsValid
        && ScriptVariablesSyncSystem.IsValid
        && LinkedPathPointsSyncSystem.IsValid
        && PresenceSyncSystem.IsValid
        && PlacementSyncSystem.IsValid
        && VisibilityUpdateSystem.IsValid
        && PuppetMirrorSystem.IsValid
        && MarkerOcclusionSystem.IsValid
        && NpcSimulation.IsValid
        && Scaling.IsValid
        && Summon.IsValid
        && LocalAnimationComponentDeleteImpl.IsValid
        && MappingComponentDeleteImpl.IsValid
        && PingIndicatorWidget.IsValid
        && ModVersionWidget.IsValid
        && InfoMessageWidget.IsValid
        && GameMessageWidget.IsValid
        && LobbyStatusWidget.IsValid
        && AreaManager.IsValid;

    /// <summary>
    /// Parameterless entry point. It starts the dotted path at the struct's own name, so every
    /// message it produces begins with "NativeBinding.".
    /// </summary>
    public void EnsureValid()
    {
        EnsureValid(nameof(NativeBinding));
    }

    /// <summary>
    /// Each block is checked under its own name, so the message names the null pointer's full path,
    /// e.g. "NativeBinding.HudControl.ShowMessage is null".
    /// </summary>
    public void EnsureValid(string path)
    {
        // Each call gets the path plus its field name. Starting from "NativeBinding", this call
        // passes "NativeBinding.Cef", and the block appends its own member name after that. Blocks
        // are visited in declaration order, so if several are invalid, the first one declared is
        // reached first.
        Cef.EnsureValid($"{path}.{nameof(Cef)}");
        EntityActorState.EnsureValid($"{path}.{nameof(EntityActorState)}");
        HudControl.EnsureValid($"{path}.{nameof(HudControl)}");
        CharacterCreatorControl.EnsureValid($"{path}.{nameof(CharacterCreatorControl)}");
        MarkerControl.EnsureValid($"{path}.{nameof(MarkerControl)}");
        SleepWaitControl.EnsureValid($"{path}.{nameof(SleepWaitControl)}");
        OblivionClientState.EnsureValid($"{path}.{nameof(OblivionClientState)}");
        CellDiscovery.EnsureValid($"{path}.{nameof(CellDiscovery)}");
        TesUeRegistry.EnsureValid($"{path}.{nameof(TesUeRegistry)}");
        NetworkIdRegistry.EnsureValid($"{path}.{nameof(NetworkIdRegistry)}");
        OblivionInputHandler.EnsureValid($"{path}.{nameof(OblivionInputHandler)}");
        GameFlowControl.EnsureValid($"{path}.{nameof(GameFlowControl)}");
        NativeOblivionArchetypes.EnsureValid($"{path}.{nameof(NativeOblivionArchetypes)}");
        TransformSyncSystem.EnsureValid($"{path}.{nameof(TransformSyncSystem)}");
        AnimationSyncSystem.EnsureValid($"{path}.{nameof(AnimationSyncSystem)}");
        AppearanceSyncSystem.EnsureValid($"{path}.{nameof(AppearanceSyncSystem)}");
        CharacterIdentitySyncSystem.EnsureValid($"{path}.{nameof(CharacterIdentitySyncSystem)}");
        EquipmentSyncSystem.EnsureValid($"{path}.{nameof(EquipmentSyncSystem)}");
        VitalsSyncSystem.EnsureValid($"{path}.{nameof(VitalsSyncSystem)}");
        AiSyncSystem.EnsureValid($"{path}.{nameof(AiSyncSystem)}");
        PlayerActivitySyncSystem.EnsureValid($"{path}.{nameof(PlayerActivitySyncSystem)}");
        AttributesSyncSystem.EnsureValid($"{path}.{nameof(AttributesSyncSystem)}");
        ParentCellSyncSystem.EnsureValid($"{path}.{nameof(ParentCellSyncSystem)}");
        QuiverSyncSystem.EnsureValid($"{path}.{nameof(QuiverSyncSystem)}");
        DroppedItemExtraDataSyncSystem.EnsureValid($"{path}.{nameof(DroppedItemExtraDataSyncSystem)}");
        ContainerItemsSyncSystem.EnsureValid($"{path}.{nameof(ContainerItemsSyncSystem)}");
        FloraSyncSystem.EnsureValid($"{path}.{nameof(FloraSyncSystem)}");
        LockSyncSystem.EnsureValid($"{path}.{nameof(LockSyncSystem)}");
        DoorSyncSystem.EnsureValid($"{path}.{nameof(DoorSyncSystem)}");
        AlchemyFormMaterializationSystem.EnsureValid($"{path}.{nameof(AlchemyFormMaterializationSystem)}");
        SpellFormMaterializationSystem.EnsureValid($"{path}.{nameof(SpellFormMaterializationSystem)}");
        LocalPlayerCharacterAlchemyFormSyncSystem.EnsureValid($"{path}.{nameof(LocalPlayerCharacterAlchemyFormSyncSystem)}");
        LocalPlayerCharacterSpellFormSyncSystem.EnsureValid($"{path}.{nameof(LocalPlayerCharacterSpellFormSyncSystem)}");
        EnchantedItemFormMaterializationSystem.EnsureValid($"{path}.{nameof(EnchantedItemFormMaterializationSystem)}");
        LocalPlayerCharacterEnchantedItemFormSyncSystem.EnsureValid($"{path}.{nameof(LocalPlayerCharacterEnchantedItemFormSyncSystem)}");
        TimeSyncSystem.EnsureValid($"{path}.{nameof(TimeSyncSystem)}");
        WeatherSyncSystem.EnsureValid($"{path}.{nameof(WeatherSyncSystem)}");
        JournalSyncSystem.EnsureValid($"{path}.{nameof(JournalSyncSystem)}");
        WorldStateSyncSystem.EnsureValid($"{path}.{nameof(WorldStateSyncSystem)}");
        DialogueSyncSystem.EnsureValid($"{path}.{nameof(DialogueSyncSystem)}");
        SpokenTopicsSyncSystem.EnsureValid($"{path}.{nameof(SpokenTopicsSyncSystem)}");
        DifficultySyncSystem.EnsureValid($"{path}.{nameof(DifficultySyncSystem)}");
        ScriptPolicySyncSystem.EnsureValid($"{path}.{nameof(ScriptPolicySyncSystem)}");
        ScriptPolicyDefaultSyncSystem.EnsureValid($"{path}.{nameof(ScriptPolicyDefaultSyncSystem)}");
        SequenceSyncSystem.EnsureValid($"{path}.{nameof(SequenceSyncSystem)}");
        ScriptVariablesSyncSystem.EnsureValid($"{path}.{nameof(ScriptVariablesSyncSystem)}");
        LinkedPathPointsSyncSystem.EnsureValid($"{path}.{nameof(LinkedPathPointsSyncSystem)}");
        PresenceSyncSystem.EnsureValid($"{path}.{nameof(PresenceSyncSystem)}");
        PlacementSyncSystem.EnsureValid($"{path}.{nameof(PlacementSyncSystem)}");
        VisibilityUpdateSystem.EnsureValid($"{path}.{nameof(VisibilityUpdateSystem)}");
        PuppetMirrorSystem.EnsureValid($"{path}.{nameof(PuppetMirrorSystem)}");
        MarkerOcclusionSystem.EnsureValid($"{path}.{nameof(MarkerOcclusionSystem)}");
        NpcSimulation.EnsureValid($"{path}.{nameof(NpcSimulation)}");
        Scaling.EnsureValid($"{path}.{nameof(Scaling)}");
        Summon.EnsureValid($"{path}.{nameof(Summon)}");
        LocalAnimationComponentDeleteImpl.EnsureValid($"{path}.{nameof(LocalAnimationComponentDeleteImpl)}");
        MappingComponentDeleteImpl.EnsureValid($"{path}.{nameof(MappingComponentDeleteImpl)}");
        PingIndicatorWidget.EnsureValid($"{path}.{nameof(PingIndicatorWidget)}");
        ModVersionWidget.EnsureValid($"{path}.{nameof(ModVersionWidget)}");
        InfoMessageWidget.EnsureValid($"{path}.{nameof(InfoMessageWidget)}");
        GameMessageWidget.EnsureValid($"{path}.{nameof(GameMessageWidget)}");
        LobbyStatusWidget.EnsureValid($"{path}.{nameof(LobbyStatusWidget)}");
        // The list mirrors the field list and IsValid line for line. Keeping all three in the same
        // order makes a skipped block easy to spot when the struct grows.
        AreaManager.EnsureValid($"{path}.{nameof(AreaManager)}");
    }
}

/// <summary>
/// Everything the mod hands the game at once, in the order <see cref="DI.GetManagedBinding"/> fills it.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct ManagedBinding
{
    /// <summary>
    /// Goes the opposite way to NativeBinding and carries no IsValid or EnsureValid here. Its
    /// sequential field order sets the layout the receiving side reads. Area is AreaManager's
    /// managed block, and AreaManager also has a block in NativeBinding, so that type binds in both
    /// directions.
    /// </summary>
    public AreaManager.ManagedBinding Area;
    public NativeMappedEventManager.ManagedBinding NativeMappedEventManager;
    public NativeMappingPolicyDirectory.ManagedBinding NativeMappingPolicyDirectory;
    public OblivionMpAreaState.ManagedBinding OblivionMpAreaState;
    /// <summary>
    /// CellDiscoveryManager and the three form materialization systems below also appear in
    /// NativeBinding. Each of them exchanges a ManagedBinding outward and a NativeBinding inward.
    /// </summary>
    public CellDiscoveryManager.ManagedBinding CellDiscovery;
    public AlchemyFormMaterializationSystem.ManagedBinding AlchemyFormMaterializationSystem;
    public SpellFormMaterializationSystem.ManagedBinding SpellFormMaterializationSystem;
    public EnchantedItemFormMaterializationSystem.ManagedBinding EnchantedItemFormMaterializationSystem;
}
