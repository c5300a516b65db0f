using Friflo.Engine.ECS;
using BraviLor.Api.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Components;
using OblivionMpCSharpMod.ECS.Components;

namespace OblivionMpCSharpMod.ECS.Entities;

/// <summary>
/// A player's main character entity seen with its game actor: the pawn it is bound to here and
/// that pawn's ref id. Holds only the entity, so every read sees the current components.
/// </summary>
internal readonly struct MainCharacterEntity(Entity entity)
{
    public Entity Entity { get; } = entity;

    /// <summary>
    /// True once the entity was deleted, or for a default value.
    /// </summary>
    public bool IsNull => Entity.IsNull;

    /// <summary>
    /// The game actor bound to the character here, zero while none is.
    /// </summary>
    public nint Pawn => Entity.GetComponent<MappingComponent<nint>>().GameObject;

    public bool HasPawn => Pawn != nint.Zero;

    /// <summary>
    /// Binds the character to a game actor and its ref id; a zero pawn with ref id 0 unbinds it.
    /// </summary>
    public void SetPawn(nint pawn, uint refId)
    {
        Entity.GetComponent<MappingComponent<nint>>().GameObject = pawn;
        Entity.GetComponent<LocalRefIdComponent>().RefId = refId;
    }

    /// <summary>
    /// Only main character entities carry the main character component.
    /// </summary>
    public static bool IsMainCharacter(Entity entity) => !entity.IsNull && entity.HasComponent<MainCharacterComponent>();

    // The character's components in place: a write through the reference lands on the entity.
    public ref AppearanceComponent GetAppearance() => ref Entity.GetComponent<AppearanceComponent>();
    public ref SkillAttributesComponent GetSkillAttributes() => ref Entity.GetComponent<SkillAttributesComponent>();
    public ref EffectsAttributesComponent GetEffectsAttributes() => ref Entity.GetComponent<EffectsAttributesComponent>();
    public ref SocialAttributesComponent GetSocialAttributes() => ref Entity.GetComponent<SocialAttributesComponent>();
    public ref EquipmentComponent GetEquipment() => ref Entity.GetComponent<EquipmentComponent>();
    public ref AnimationStateComponent GetAnimationState() => ref Entity.GetComponent<AnimationStateComponent>();
    public ref QuiverComponent GetQuiver() => ref Entity.GetComponent<QuiverComponent>();
    public ref PlayerActivityComponent GetPlayerActivity() => ref Entity.GetComponent<PlayerActivityComponent>();
    public ref TransformComponent GetTransform() => ref Entity.GetComponent<TransformComponent>();
    public ref VitalsComponent GetVitals() => ref Entity.GetComponent<VitalsComponent>();

    /// <summary>
    /// Unchecked, so any actor entity can be read as a main character for its pawn; use
    /// <see cref="IsMainCharacter"/> where the kind matters.
    /// </summary>
    public static implicit operator MainCharacterEntity(Entity entity) => new(entity);
}
