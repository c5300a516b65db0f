/*
 * Tells each registry which game components it holds, one class per registry kind. Four classes
 * name the components carried once per area, per player, per cell and on the session entity. The
 * other two register the same 48 components in the same alphabetical order: one list goes to the
 * native registry, the other to the networked one. Every area, player, cell and world component
 * named here also appears in both full lists. Each Register call passes a default instance of the
 * component type to the registry it is given and returns nothing.
 */
using BraviLor.Api.ECS.Registry;
using BraviLor.Api.Multiplayer.ECS.Registry;
using BraviLor.Relay.Common.Oblivion.ECS.Components;

namespace BraviLor.Relay.Common.Oblivion.ECS.Registry;

/// <summary>
/// What every area carries: its time of day and weather, the same for all players in it.
/// </summary>
internal class OblivionAreaRegistration : IAreaComponentRegistration
{
    /// <summary>
    /// Two components per area. The time and weather are kept once for the area rather than per
    /// player, so every game in the area reads one value.
    /// </summary>
    public void Register(IAreaComponentRegistry registry)
    {
        registry.RegisterComponent(default(TimeComponent));
        // WeatherComponent is a weather form id plus a transition ratio, so the shared state
        // includes how far a change has got, not only its end.
        registry.RegisterComponent(default(WeatherComponent));
    }
}

/// <summary>
/// What every player entity carries: the nickname shown over the player's character.
/// </summary>
internal class OblivionPlayerRegistration : IPlayerComponentRegistration
{
    /// <summary>
    /// The player scope holds only the nickname. The character's own state, such as vitals and
    /// equipment, sits on the main character archetype built in OblivionComponentUtils instead.
    /// </summary>
    public void Register(IPlayerComponentRegistry registry)
    {
        registry.RegisterComponent(default(NicknameComponent));
    }
}

/// <summary>
/// What every cell entity carries: whether its actors have been reported to the server.
/// </summary>
internal class OblivionCellRegistration : ICellComponentRegistration
{
    /// <summary>
    /// One component per cell. It records whether the cell's actors have been reported, so it lives
    /// on the cell entity rather than on each actor.
    /// </summary>
    public void Register(ICellComponentRegistry registry)
    {
        registry.RegisterComponent(default(CellDiscoveryComponent));
    }
}

/// <summary>
/// What the session entity carries: the state of the game world all players share.
/// </summary>
internal class OblivionWorldRegistration : IWorldComponentRegistration
{
    /// <summary>
    /// Eight components on the one session entity. None of them belongs to any area, player or
    /// cell.
    /// </summary>
    public void Register(IWorldComponentRegistry registry)
    {
        registry.RegisterComponent(default(LoadOrderComponent));
        registry.RegisterComponent(default(ScalingComponent));
        registry.RegisterComponent(default(DifficultyComponent));
        registry.RegisterComponent(default(ScriptPolicyDefaultComponent));
        registry.RegisterComponent(default(JournalComponent));
        // WorldStateComponent keeps its globals in an InlineList, inside the struct itself with a
        // fixed capacity set by its storage type. Adding a global past that capacity throws, so
        // the number of shared globals is bounded.
        registry.RegisterComponent(default(WorldStateComponent));
        registry.RegisterComponent(default(SpokenTopicsComponent));
        // The dialogue and spoken topics sit on the world entity, next to the journal, so that
        // dialogue state is one shared value for the session.
        registry.RegisterComponent(default(DialogueComponent));
    }
}

/// <summary>
/// Registers every networked game component with the native side, so the game can read and write them.
/// </summary>
internal class OblivionNativeRegistration : INativeComponentRegistration
{
    /// <summary>
    /// The full set of 48 components, the same as in the networked list below. Components used only
    /// by one scope, such as NicknameComponent or TimeComponent, are still registered here so the
    /// native side covers them too.
    /// </summary>
    public void Register(INativeComponentRegistry registry)
    {
        registry.RegisterComponent(default(AiIntentComponent));
        registry.RegisterComponent(default(AiStateComponent));
        registry.RegisterComponent(default(AlchemyFormComponent));
        registry.RegisterComponent(default(AnimationMovementComponent));
        registry.RegisterComponent(default(AnimationStateComponent));
        registry.RegisterComponent(default(AppearanceComponent));
        registry.RegisterComponent(default(BaseIdComponent));
        registry.RegisterComponent(default(CellDiscoveryComponent));
        registry.RegisterComponent(default(CharacterIdentityComponent));
        registry.RegisterComponent(default(ContainerItemsComponent));
        registry.RegisterComponent(default(DialogueComponent));
        registry.RegisterComponent(default(DifficultyComponent));
        registry.RegisterComponent(default(DoorFollowComponent));
        registry.RegisterComponent(default(DoorwayComponent));
        // DroppedItemExtraDataComponent is one of the two components the dropped item archetype
        // adds to a plain reference, the other being StackCountComponent.
        registry.RegisterComponent(default(DroppedItemExtraDataComponent));
        registry.RegisterComponent(default(EffectsAttributesComponent));
        registry.RegisterComponent(default(EnchantedItemFormComponent));
        registry.RegisterComponent(default(EquipmentComponent));
        registry.RegisterComponent(default(FloraComponent));
        registry.RegisterComponent(default(JournalComponent));
        registry.RegisterComponent(default(LevelComponent));
        registry.RegisterComponent(default(LinkedPathPointsComponent));
        registry.RegisterComponent(default(LoadOrderComponent));
        registry.RegisterComponent(default(LockComponent));
        registry.RegisterComponent(default(MainCharacterComponent));
        registry.RegisterComponent(default(NicknameComponent));
        registry.RegisterComponent(default(ParentCellComponent));
        registry.RegisterComponent(default(PlayerActivityComponent));
        registry.RegisterComponent(default(PresenceComponent));
        registry.RegisterComponent(default(QuiverComponent));
        // RefIdComponent is on every reference archetype but not on the main character. A player's
        // character has no ref id and is spawned from its base form instead.
        registry.RegisterComponent(default(RefIdComponent));
        registry.RegisterComponent(default(RiddenByComponent));
        registry.RegisterComponent(default(ScalingComponent));
        registry.RegisterComponent(default(ScriptPolicyComponent));
        registry.RegisterComponent(default(ScriptPolicyDefaultComponent));
        registry.RegisterComponent(default(ScriptVariablesComponent));
        registry.RegisterComponent(default(SequenceComponent));
        registry.RegisterComponent(default(SkillAttributesComponent));
        registry.RegisterComponent(default(SocialAttributesComponent));
        registry.RegisterComponent(default(SpellFormComponent));
        registry.RegisterComponent(default(SpokenTopicsComponent));
        registry.RegisterComponent(default(StackCountComponent));
        // SummonedByComponent is the only component the summon archetype adds on top of the npc
        // archetype.
        registry.RegisterComponent(default(SummonedByComponent));
        registry.RegisterComponent(default(TimeComponent));
        registry.RegisterComponent(default(TransformComponent));
        // VitalsComponent has sequential layout, four floats followed by a byte for the death
        // flag. Its field indices in Vitals.Fields count from Hp as 0 through Fatigue as 3.
        registry.RegisterComponent(default(VitalsComponent));
        registry.RegisterComponent(default(WeatherComponent));
        registry.RegisterComponent(default(WorldStateComponent));
    }
}

/// <summary>
/// Every networked game component, so each gets a network id and replicates.
/// </summary>
internal class OblivionNetworkedComponentRegistration : INetworkedComponentRegistration
{
    /// <summary>
    /// Repeats the native list above entry for entry. Both lists follow alphabetical order by type
    /// name, so a component added to one can be checked against the same position in the other.
    /// </summary>
    public void Register(INetworkedComponentRegistry registry)
    {
        registry.RegisterComponent(default(AiIntentComponent));
        registry.RegisterComponent(default(AiStateComponent));
        registry.RegisterComponent(default(AlchemyFormComponent));
        registry.RegisterComponent(default(AnimationMovementComponent));
        registry.RegisterComponent(default(AnimationStateComponent));
        registry.RegisterComponent(default(AppearanceComponent));
        registry.RegisterComponent(default(BaseIdComponent));
        registry.RegisterComponent(default(CellDiscoveryComponent));
        registry.RegisterComponent(default(CharacterIdentityComponent));
        registry.RegisterComponent(default(ContainerItemsComponent));
        registry.RegisterComponent(default(DialogueComponent));
        registry.RegisterComponent(default(DifficultyComponent));
        registry.RegisterComponent(default(DoorFollowComponent));
        registry.RegisterComponent(default(DoorwayComponent));
        registry.RegisterComponent(default(DroppedItemExtraDataComponent));
        registry.RegisterComponent(default(EffectsAttributesComponent));
        registry.RegisterComponent(default(EnchantedItemFormComponent));
        registry.RegisterComponent(default(EquipmentComponent));
        registry.RegisterComponent(default(FloraComponent));
        registry.RegisterComponent(default(JournalComponent));
        registry.RegisterComponent(default(LevelComponent));
        registry.RegisterComponent(default(LinkedPathPointsComponent));
        registry.RegisterComponent(default(LoadOrderComponent));
        registry.RegisterComponent(default(LockComponent));
        registry.RegisterComponent(default(MainCharacterComponent));
        // NicknameComponent is registered here as well as in the player scope. The scope list says
        // where the component lives, while this list makes it replicate.
        registry.RegisterComponent(default(NicknameComponent));
        registry.RegisterComponent(default(ParentCellComponent));
        registry.RegisterComponent(default(PlayerActivityComponent));
        registry.RegisterComponent(default(PresenceComponent));
        registry.RegisterComponent(default(QuiverComponent));
        registry.RegisterComponent(default(RefIdComponent));
        registry.RegisterComponent(default(RiddenByComponent));
        registry.RegisterComponent(default(ScalingComponent));
        registry.RegisterComponent(default(ScriptPolicyComponent));
        registry.RegisterComponent(default(ScriptPolicyDefaultComponent));
        registry.RegisterComponent(default(ScriptVariablesComponent));
        registry.RegisterComponent(default(SequenceComponent));
        registry.RegisterComponent(default(SkillAttributesComponent));
        registry.RegisterComponent(default(SocialAttributesComponent));
        registry.RegisterComponent(default(SpellFormComponent));
        registry.RegisterComponent(default(SpokenTopicsComponent));
        registry.RegisterComponent(default(StackCountComponent));
        registry.RegisterComponent(default(SummonedByComponent));
        registry.RegisterComponent(default(TimeComponent));
        // TransformComponent, ParentCellComponent and BaseIdComponent make up every placed
        // archetype. The form entity archetypes carry none of them.
        registry.RegisterComponent(default(TransformComponent));
        registry.RegisterComponent(default(VitalsComponent));
        registry.RegisterComponent(default(WeatherComponent));
        registry.RegisterComponent(default(WorldStateComponent));
    }
}
