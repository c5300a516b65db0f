/*
 * Creates networked form entities for the local player's enchanted items. The shared base reads
 * the entries from the game and decides which ones need a new entity. This subclass supplies the
 * archetype to use, each entry's local form id and effect range, and fills the
 * EnchantedItemFormComponent on the entity the base has just created. CopyItemData is internal and
 * static and uses no instance state, so it can be called without an instance of the system.
 */
using OblivionMpCSharpMod.ECS.Registry;
using OblivionMpCSharpMod.ECS.Values;
using Friflo.Engine.ECS;
using Microsoft.Extensions.Logging;
using BraviLor.Api.ECS.Worlds;
using BraviLor.Api.Idents;
using BraviLor.Relay.Common.Oblivion.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Values;
using BraviLor.SDK.Client.Relay.State;

namespace OblivionMpCSharpMod.ECS.Systems;

internal sealed class LocalPlayerCharacterEnchantedItemFormSyncSystem : LocalPlayerCharacterFormSyncSystemBase<LocalEnchantedItemFormEntry>
{
    /// <summary>
    /// Registration that supplies the archetype. It is read each time FormArchetype is accessed.
    /// </summary>
    private readonly ClientOblivionMpArchetypeRegistration _oblivionArchetype;

    public LocalPlayerCharacterEnchantedItemFormSyncSystem(
        OblivionMpEventBus eventBus,
        Store world,
        ClientNetworkedEntityState netEntity,
        OblivionMpCSharpMod.State.OblivionMpPlayerState playerState,
        ClientOblivionMpArchetypeRegistration oblivionArchetype,
        ILogger logger) : base(eventBus, world, netEntity, playerState, logger)
    {
        _oblivionArchetype = oblivionArchetype;
    }

    protected override ArchetypeId FormArchetype => _oblivionArchetype.EnchantedItemFormEntityArchetype;
    protected override uint GetLocalFormId(in LocalEnchantedItemFormEntry entry) => entry.LocalFormId;
    /// <summary>
    /// The second value is a count: EffectStart 4 with EffectCount 3 selects effects 4, 5 and 6.
    /// </summary>
    protected override (int Start, int Count) GetEffectRange(in LocalEnchantedItemFormEntry entry) => (entry.EffectStart, entry.EffectCount);

    /// <summary>
    /// The base calls this right after creating the entity with FormArchetype. At that point
    /// effects holds only this entry's slice of the shared effect list.
    /// </summary>
    protected override void ApplyFormData(
        Entity entity,
        in LocalEnchantedItemFormEntry entry,
        in BraviLor.Native.Container.NativeList<MagicEffectEntry> effects)
    {
        // The component is taken by ref, so the writes below land in the stored component. This
        // assumes the enchanted item archetype includes EnchantedItemFormComponent.
        ref var form = ref entity.GetComponent<EnchantedItemFormComponent>();
        CopyItemData(ref form, entry);
        form.SetEffects(effects);
    }

    /// <summary>
    /// Copies every item field from the entry one by one and leaves effects alone. A field added to
    /// both types is never set on the component unless it is also added here.
    /// </summary>
    internal static void CopyItemData(ref EnchantedItemFormComponent form, in LocalEnchantedItemFormEntry entry)
    {
        form.ItemFormType = entry.ItemFormType;
        form.Name = entry.Name;
        form.MaxCharge = entry.MaxCharge;
        form.Value = entry.Value;
        form.Weight = entry.Weight;
        form.ScriptFormId = entry.ScriptFormId;
        form.Health = entry.Health;
        form.AttackDamage = entry.AttackDamage;
        form.ArmorRating = entry.ArmorRating;
        form.WeaponType = entry.WeaponType;
        form.WeaponSpeed = entry.WeaponSpeed;
        form.WeaponReach = entry.WeaponReach;
        form.WeaponFlags = entry.WeaponFlags;
        form.ModelPath = entry.ModelPath;
        form.ModelBound = entry.ModelBound;
        form.IconPath = entry.IconPath;
        form.BipedSlots = entry.BipedSlots;
        form.BipedFlags = entry.BipedFlags;
        form.MaleBipedModelPath = entry.MaleBipedModelPath;
        form.MaleBipedModelBound = entry.MaleBipedModelBound;
        form.FemaleBipedModelPath = entry.FemaleBipedModelPath;
        form.FemaleBipedModelBound = entry.FemaleBipedModelBound;
        form.MaleGroundModelPath = entry.MaleGroundModelPath;
        form.MaleGroundModelBound = entry.MaleGroundModelBound;
        form.FemaleGroundModelPath = entry.FemaleGroundModelPath;
        form.FemaleGroundModelBound = entry.FemaleGroundModelBound;
        form.MaleIconPath = entry.MaleIconPath;
        form.FemaleIconPath = entry.FemaleIconPath;
        form.BlueprintClassPath = entry.BlueprintClassPath;
        form.BodyPartActorClassPath = entry.BodyPartActorClassPath;
        form.EnchantmentType = entry.EnchantmentType;
        form.EnchantmentCharge = entry.EnchantmentCharge;
        form.EnchantmentCost = entry.EnchantmentCost;
        form.EnchantmentFlags = entry.EnchantmentFlags;
    }
}
