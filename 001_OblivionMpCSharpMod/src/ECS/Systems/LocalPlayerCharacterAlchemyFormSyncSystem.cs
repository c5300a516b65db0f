/*
 * Fills in the alchemy-specific parts of the local player character's form sync. It gives the base
 * class the alchemy form archetype, each entry's local form ID and its effect range. It then
 * writes an entry's fields and effects onto the entity's AlchemyFormComponent.
 */
using Friflo.Engine.ECS;
using Microsoft.Extensions.Logging;
using OblivionMpCSharpMod.ECS.Registry;
using OblivionMpCSharpMod.ECS.Values;
using OblivionMpCSharpMod.GameEvents;
using OblivionMpCSharpMod.State;
using BraviLor.Api.ECS.Worlds;
using BraviLor.Api.Idents;
using BraviLor.Native.Container;
using BraviLor.Relay.Common.Oblivion.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Values;
using BraviLor.SDK.Client.Relay.State;

namespace OblivionMpCSharpMod.ECS.Systems;

internal sealed class LocalPlayerCharacterAlchemyFormSyncSystem(
    OblivionMpEventBus eventBus,
    Store world,
    ClientNetworkedEntityState netEntity,
    OblivionMpPlayerState playerState,
    ClientOblivionMpArchetypeRegistration oblivionArchetype,
    ILogger logger
)
    : LocalPlayerCharacterFormSyncSystemBase<LocalAlchemyFormEntry>(eventBus, world, netEntity, playerState, logger)
{
    protected override ArchetypeId FormArchetype
    {
        get { return oblivionArchetype.AlchemyFormEntityArchetype; }
    }

    protected override uint GetLocalFormId(in LocalAlchemyFormEntry entry)
    {
        return entry.LocalFormId;
    }

    protected override (int, int) GetEffectRange(in LocalAlchemyFormEntry entry)
    {
        // Start index and count, in that order, of this entry's effects.
        return (entry.EffectStart, entry.EffectCount);
    }

    protected override void ApplyFormData(Entity entity, in LocalAlchemyFormEntry entry,
        in NativeList<MagicEffectEntry> effects)
    {
        // Taken by ref, so the writes below change the stored component rather than a copy.
        ref var form = ref entity.GetComponent<AlchemyFormComponent>();

        CopyFormData(ref form, in entry);
        form.SetEffects(in effects);
    }

    /// <summary>
    /// Copies every field except the effects, which ApplyFormData sets separately through
    /// SetEffects.
    /// </summary>
    internal static void CopyFormData(ref AlchemyFormComponent form, in LocalAlchemyFormEntry entry)
    {
        form.Value = entry.Value;
        form.Weight = entry.Weight;
        form.Flags = entry.Flags;
        form.Name = entry.Name;
        form.ModelPath = entry.ModelPath;
        form.IconPath = entry.IconPath;
    }
}
