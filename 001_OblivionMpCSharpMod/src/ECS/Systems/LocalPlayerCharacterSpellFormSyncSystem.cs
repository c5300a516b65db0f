/*
 * Spell counterpart of the enchanted item form sync. The shared base reads the local player's
 * spell forms and creates entities for new ones. This class supplies the spell form archetype and
 * each entry's local id and effect range. It then fills SpellFormComponent with the magicka cost,
 * spell type, flags and the entry's effects.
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

internal sealed class LocalPlayerCharacterSpellFormSyncSystem : LocalPlayerCharacterFormSyncSystemBase<LocalSpellFormEntry>
{
    private readonly ClientOblivionMpArchetypeRegistration _oblivionArchetype;

    public LocalPlayerCharacterSpellFormSyncSystem(
        OblivionMpEventBus eventBus,
        Store world,
        ClientNetworkedEntityState netEntity,
        OblivionMpCSharpMod.State.OblivionMpPlayerState playerState,
        ClientOblivionMpArchetypeRegistration oblivionArchetype,
        ILogger logger) : base(eventBus, world, netEntity, playerState, logger)
    {
        _oblivionArchetype = oblivionArchetype;
    }

    protected override ArchetypeId FormArchetype => _oblivionArchetype.SpellFormEntityArchetype;
    protected override uint GetLocalFormId(in LocalSpellFormEntry entry) => entry.LocalFormId;
    /// <summary>
    /// Start index and count into the shared effect list. For example, start 2 and count 2 selects
    /// effects 2 and 3.
    /// </summary>
    protected override (int Start, int Count) GetEffectRange(in LocalSpellFormEntry entry) => (entry.EffectStart, entry.EffectCount);

    protected override void ApplyFormData(
        Entity entity,
        in LocalSpellFormEntry entry,
        in BraviLor.Native.Container.NativeList<MagicEffectEntry> effects)
    {
        // The component is taken by ref so the writes land in the stored component. The spell form
        // archetype must include SpellFormComponent.
        ref var form = ref entity.GetComponent<SpellFormComponent>();
        form.MagickaCost = entry.MagickaCost;
        form.SpellType = entry.SpellType;
        form.Flags = entry.Flags;
        form.SetEffects(effects);
    }
}
