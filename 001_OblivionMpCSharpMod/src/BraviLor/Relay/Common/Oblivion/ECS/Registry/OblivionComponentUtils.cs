using BraviLor.Api.ECS.Registry;
using BraviLor.Relay.Common.Oblivion.ECS.Components;

namespace BraviLor.Relay.Common.Oblivion.ECS.Registry;

/// <summary>
/// The networked components each kind of entity carries, as client and server both build it; a
/// client extends these with its local components. Each call returns a new builder, so extending
/// one leaves the others as they are.
/// </summary>
public static class OblivionComponentUtils
{
    /// <summary>
    /// A player's character: everything its owner's game shows of it. It has no ref id, since no
    /// plugin places it; another game spawns it from its base form.
    /// </summary>
    public static ArchetypeBuilder GetServerMainCharacterArchetype() => Placed()
        .Add<MainCharacterComponent>()
        .Add<AnimationMovementComponent>()
        .Add<AnimationStateComponent>()
        .Add<AppearanceComponent>()
        .Add<CharacterIdentityComponent>()
        .Add<VitalsComponent>()
        .Add<PlayerActivityComponent>()
        .Add<SocialAttributesComponent>()
        .Add<SkillAttributesComponent>()
        .Add<EffectsAttributesComponent>()
        .Add<QuiverComponent>()
        .Add<EquipmentComponent>()
        .Add<LevelComponent>();

    /// <summary>An item lying in the world, as one stack.</summary>
    public static ArchetypeBuilder GetServerDroppedItemArchetype() => Reference()
        .Add<StackCountComponent>()
        .Add<DroppedItemExtraDataComponent>();

    public static ArchetypeBuilder GetServerFurnitureArchetype() => Reference();

    public static ArchetypeBuilder GetServerNpcArchetype() => Reference()
        .Add<AnimationMovementComponent>()
        .Add<AnimationStateComponent>()
        .Add<VitalsComponent>()
        .Add<QuiverComponent>()
        .Add<EquipmentComponent>()
        .Add<LevelComponent>()
        .Add<AiIntentComponent>()
        .Add<AiStateComponent>()
        .Add<DoorFollowComponent>()
        .Add<RiddenByComponent>()
        .Add<ScriptVariablesComponent>()
        .Add<ScriptPolicyComponent>();

    /// <summary>A creature the server holds as summoned: an npc that also knows its master.</summary>
    public static ArchetypeBuilder GetServerSummonArchetype() => GetServerNpcArchetype()
        .Add<SummonedByComponent>();

    public static ArchetypeBuilder GetServerContainerArchetype() => Reference()
        .Add<ContainerItemsComponent>()
        .Add<LockComponent>()
        .Add<ScriptVariablesComponent>()
        .Add<ScriptPolicyComponent>();

    public static ArchetypeBuilder GetServerFloraArchetype() => Reference()
        .Add<FloraComponent>();

    public static ArchetypeBuilder GetServerDoorArchetype() => Reference()
        .Add<DoorwayComponent>()
        .Add<LockComponent>()
        .Add<SequenceComponent>()
        .Add<LinkedPathPointsComponent>()
        .Add<ScriptVariablesComponent>()
        .Add<ScriptPolicyComponent>();

    public static ArchetypeBuilder GetServerActivatorArchetype() => Reference()
        .Add<SequenceComponent>()
        .Add<LinkedPathPointsComponent>()
        .Add<ScriptVariablesComponent>()
        .Add<ScriptPolicyComponent>();

    /// <summary>Form entities carry only their form's data; nothing of them stands in a cell.</summary>
    public static ArchetypeBuilder GetServerAlchemyFormEntityArchetype() => new ArchetypeBuilder()
        .Add<AlchemyFormComponent>();

    public static ArchetypeBuilder GetServerSpellFormEntityArchetype() => new ArchetypeBuilder()
        .Add<SpellFormComponent>();

    public static ArchetypeBuilder GetServerEnchantedItemFormEntityArchetype() => new ArchetypeBuilder()
        .Add<EnchantedItemFormComponent>();

    /// <summary>What anything standing in a cell has: where it is, and what it is made from.</summary>
    private static ArchetypeBuilder Placed() => new ArchetypeBuilder()
        .Add<TransformComponent>()
        .Add<ParentCellComponent>()
        .Add<BaseIdComponent>();

    /// <summary>
    /// A reference from the load order or made by the server: placed, known by its ref id, and
    /// enabled or disabled by scripts.
    /// </summary>
    private static ArchetypeBuilder Reference() => Placed()
        .Add<RefIdComponent>()
        .Add<PresenceComponent>();
}
