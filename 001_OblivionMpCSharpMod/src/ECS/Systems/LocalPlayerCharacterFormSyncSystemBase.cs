/*
 * Base class for systems that mirror the local player's dynamic forms from the game into networked
 * entities. The game side is bound through BindNative. Each update, the system asks the game to
 * fill one list of form entries and one flat list of magic effects. For every entry whose local
 * form id no LocalDynamicFormComponent carries yet, it creates a global entity tagged with that
 * id, takes that entry's effects out of the flat list, and lets the subclass fill the form
 * component. The system owns all three native lists and reuses them on every update.
 */
using System;
using OblivionMpCSharpMod.ECS.Components;
using BraviLor.Api.Attributes;
using OblivionMpCSharpMod.Interop.Systems;
using Friflo.Engine.ECS;
using Friflo.Engine.ECS.Systems;
using Microsoft.Extensions.Logging;
using BraviLor.Api.ECS.Worlds;
using BraviLor.Api.Idents;
using BraviLor.Native.Container;
using BraviLor.Native.LowLevel;
using BraviLor.Native.Logging;
using BraviLor.Relay.Common.Oblivion.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Values;
using BraviLor.SDK.Client.Relay.State;

namespace OblivionMpCSharpMod.ECS.Systems;

/// <summary>
/// TEntry must be unmanaged so the native reader can write entries directly into a
/// NativeList&lt;TEntry&gt;.
/// </summary>
internal abstract class LocalPlayerCharacterFormSyncSystemBase<TEntry> : BaseSystem, INativeBindable<LocalPlayerCharacterFormSyncSystemBase<TEntry>.NativeBinding> where TEntry : unmanaged
{
    private readonly OblivionMpEventBus _eventBus;
    private readonly ClientNetworkedEntityState _netEntity;
    private readonly State.OblivionMpPlayerState _playerState;
    private readonly ILogger _logger;
    /// <summary>
    /// Index from a local form id to the entities carrying it. The update uses it to skip ids that
    /// some entity already carries.
    /// </summary>
    private readonly ComponentIndex<LocalDynamicFormComponent, uint> _formEntitiesByFormId;
    private NativeBinding _binding;
    /// <summary>
    /// The native reader clears and refills _entries and _effects on each update. Each entry refers
    /// into _effects by a start index and a count.
    /// </summary>
    private NativeList<TEntry> _entries;
    private NativeList<MagicEffectEntry> _effects;
    /// <summary>
    /// Scratch list that holds one form's effects at a time. CopyFormEffects clears it before each
    /// use.
    /// </summary>
    private NativeList<MagicEffectEntry> _formEffects;

    protected abstract ArchetypeId FormArchetype { get; }
    protected abstract uint GetLocalFormId(in TEntry entry);
    protected abstract void ApplyFormData(Entity entity, in TEntry entry, in NativeList<MagicEffectEntry> effects);

    protected abstract (int Start, int Count) GetEffectRange(in TEntry entry);

    [DeriveNativeBinding]
    public struct NativeBinding
    {
        public unsafe void* Target;

        /// <summary>
        /// Native reader. It receives Target and pointers to the entry list and the effect list,
        /// and fills both.
        /// </summary>
        public unsafe delegate* unmanaged[Cdecl]<void*, NativeList<TEntry>*, NativeList<MagicEffectEntry>*, void> ReadLocalPlayerForms;

        public readonly unsafe bool IsValid => Target != null &&
                                               ReadLocalPlayerForms != null;

        public readonly void EnsureValid()
        {
            EnsureValid(nameof(NativeBinding));
        }

        /// <summary>
        /// Throws on the first null member and puts the path in the message, e.g.
        /// "NativeBinding.Target is null".
        /// </summary>
        public readonly unsafe void EnsureValid(string path)
        {
            if (Target == null) throw new InvalidOperationException($"{path}.Target is null");
            if (ReadLocalPlayerForms == null) throw new InvalidOperationException($"{path}.ReadLocalPlayerForms is null");
        }
    }

    protected LocalPlayerCharacterFormSyncSystemBase(
        OblivionMpEventBus eventBus,
        Store world,
        ClientNetworkedEntityState netEntity,
        OblivionMpCSharpMod.State.OblivionMpPlayerState playerState,
        ILogger logger) : base()
    {
        _eventBus = eventBus;
        _netEntity = netEntity;
        _playerState = playerState;
        _logger = logger;
        _formEntitiesByFormId = world.ComponentIndex<LocalDynamicFormComponent, uint>();
        _entries = new NativeList<TEntry>(8);
        _effects = new NativeList<MagicEffectEntry>(32);
        _formEffects = new NativeList<MagicEffectEntry>(8);
    }

    /// <summary>
    /// Rejects a binding whose target or reader is null before storing it. OnUpdateGroup calls the
    /// stored reader without any check, so binding must happen before the first gameplay update
    /// with a pawn.
    /// </summary>
    public void BindNative(NativeBinding binding)
    {
        binding.EnsureValid();
        _binding = binding;
    }

    /// <summary>
    /// Each gameplay update, once the local main character stands for a pawn, the game lists the
    /// local player's dynamic forms. A form whose local id no entity carries yet gets its networked
    /// entity; a form already known, made here earlier or materialized from another player's, is
    /// left as it is.
    /// </summary>
    protected override unsafe void OnUpdateGroup()
    {
        if (!_eventBus.IsGameplayLevel)
        {
            return;
        }

        if (_playerState.LocalMainCharacter is not { HasPawn: true })
        {
            return;
        }

        // Both lists are emptied first so no entries from the previous update remain and effect
        // indices start at 0.
        _entries.Clear();
        _effects.Clear();
        // The fields are pinned so the native side gets stable addresses of the two list structs
        // for the duration of the call.
        fixed (NativeList<TEntry>* entries = &_entries)
        fixed (NativeList<MagicEffectEntry>* effects = &_effects)
        {
            _binding.ReadLocalPlayerForms(_binding.Target, entries, effects);
        }

        for (var i = 0; i < _entries.Count; i++)
        {
            var localFormId = GetLocalFormId(_entries[i]);
            if (_formEntitiesByFormId[localFormId].Count > 0)
            {
                continue;
            }

            CreateFormEntity(localFormId, _entries[i]);
        }
    }

    private void CreateFormEntity(uint localFormId, in TEntry entry)
    {
        // The id component is added inside the builder, so the entity carries its local form id
        // from the moment it is created.
        var formEntity = _netEntity.CreateGlobalEntity(FormArchetype, builder =>
        {
            builder.Add(new LocalDynamicFormComponent(localFormId));
        });
        // The copy happens before ApplyFormData so the subclass receives only this entry's
        // effects.
        CopyFormEffects(entry);
        ApplyFormData(formEntity, entry, _formEffects);
        _logger.LogDebug("Created {Archetype} entity for local dynamic form {LocalFormId:X8} with {EffectCount} effect(s)",
            GetType().Name,
            localFormId,
            _formEffects.Count);
    }

    /// <summary>
    /// With 10 effects, start 4 and count 3 copy effects 4, 5 and 6. Start 8 and count 3 copy
    /// effects 8 and 9, then hit index 10 and stop.
    /// </summary>
    private void CopyFormEffects(in TEntry entry)
    {
        _formEffects.Clear();
        var (effectStart, effectCount) = GetEffectRange(entry);
        for (var effectIndex = 0; effectIndex < effectCount; effectIndex++)
        {
            var sourceEffectIndex = effectStart + effectIndex;
            if (sourceEffectIndex < 0 || sourceEffectIndex >= _effects.Count)
            {
                _logger.LogError("Native form reader gave effect range [{Start}, {End}) outside its {Total} effects",
                    effectStart,
                    effectStart + effectCount,
                    _effects.Count);
                // At the first out-of-range index the error is logged once and copying ends. The
                // effects already copied stay, so the form gets a partial list.
                return;
            }

            _formEffects.Add(_effects[sourceEffectIndex]);
        }
    }
}
