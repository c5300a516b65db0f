using System.Runtime.CompilerServices;
using Friflo.Engine.ECS;
using Microsoft.Extensions.Logging;
using OblivionMpCSharpMod.Attributes;
using OblivionMpCSharpMod.ECS.Components;
using OblivionMpCSharpMod.ECS.Registry;
using OblivionMpCSharpMod.ECS.Values;
using OblivionMpCSharpMod.Memory;
using BraviLor.Api.Attributes;
using BraviLor.Api.ECS.Archetypes;
using BraviLor.Api.ECS.Components;
using BraviLor.Api.ECS.Components.Mapping;
using BraviLor.Api.ECS.Entities;
using BraviLor.Api.ECS.Worlds;
using BraviLor.Api.Idents;
using BraviLor.Api.Interop;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Api.Multiplayer.ECS.Values;
using BraviLor.Relay.Common.Oblivion.ECS.Archetypes;
using BraviLor.Relay.Common.Oblivion.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Values;
using BraviLor.SDK.Client.Relay.State;

namespace OblivionMpCSharpMod.State;

internal partial class OblivionMpEntityActorState {

    public OblivionMpEntityActorState(ILogger logger) {
        _logger = logger;
        _pendingEntities = new List<Entity>();
    }

    /// <summary>
    /// Despawns through the native binding only; the entity's mapping, refId and appearance state
    /// are left as they are, for an entity that is already being destroyed.
    /// </summary>
    public bool TryDespawnActorForDestroyedEntity(Entity entity) {
        return InternalTryDespawnActorForEntity(entity);
    }

    /// <summary>
    /// Same as the Try form, but a despawn that finds no actor is logged as a warning instead of
    /// reported to the caller.
    /// </summary>
    public void DespawnActorForExistingEntity(Entity entity, ref LocalRefIdComponent refIdComp) {
        if (!TryDespawnActorForExistingEntity(entity, ref refIdComp))
            _logger.LogWarning("Attempted to despawn an actor for {entity} but it was already null.", entity);
    }


    /// <summary>
    /// Only clears the entity's state once the native despawn succeeded; on false the mapping,
    /// refId and appearance flag are left untouched.
    /// </summary>
    public bool TryDespawnActorForExistingEntity(Entity entity, ref LocalRefIdComponent refIdComp) {
        if (!InternalTryDespawnActorForEntity(entity)) return false;
        // Resets the mapping to a zero pointer so nothing keeps reaching the actor that was just
        // despawned.
        entity.Set(new MappingComponent<IntPtr>(IntPtr.Zero));
        refIdComp.RefId = 0u;
        // Marks appearance as unsynced so it is sent again when a new actor is bound to this
        // entity.
        if (entity.HasComponent<LocalAppearanceComponent>())
            entity.GetComponent<LocalAppearanceComponent>().IsAppearanceSynced = false;
        return true;
    }

    /// <summary>
    /// Validates before storing, so a binding with any null entry throws here and never replaces
    /// the current one.
    /// </summary>
    public void BindNative(NativeBinding binding) {
        binding.EnsureValid();
        _binding = binding;
    }

    [DeriveNativeBinding]
    public partial struct NativeBinding {
        /// <summary>
        /// Cheap per-call check that every entry is set; a default binding fails it, since all
        /// pointers are zero.
        /// </summary>
        public unsafe bool IsValid =>
            (nint)Target != 0 &&
            (nint)GetLocalPlayerPawn != 0 &&
            (nint)GetLocalPlayerRefId != 0 &&
            (nint)GetActorTransform != 0 &&
            (nint)StartSpawnEntityActor != 0 &&
            (nint)TryDespawnActorForEntity != 0 &&
            (nint)GetEntityActor != 0 &&
            (nint)SetEntityActor != 0 &&
            (nint)ClearEntityActor != 0 &&
            (nint)GetEntityRefId != 0 &&
            (nint)GetEntityStatus != 0 &&
            (nint)DisableRef != 0 &&
            (nint)BringRef != 0 &&
            (nint)KeepActorOnDelete != 0 &&
            (nint)TakeKeptRefId != 0 &&
            (nint)ForgetKeptActor != 0 &&
            (nint)KeepRef != 0;

        public void EnsureValid() => EnsureValid("NativeBinding");

        /// <summary>
        /// Throws for the first null entry in declaration order, naming it as path.name.
        /// </summary>
        public unsafe void EnsureValid(string path) {
            Require((nint)Target, path, nameof(Target));
            Require((nint)GetLocalPlayerPawn, path, nameof(GetLocalPlayerPawn));
            Require((nint)GetLocalPlayerRefId, path, nameof(GetLocalPlayerRefId));
            Require((nint)GetActorTransform, path, nameof(GetActorTransform));
            Require((nint)StartSpawnEntityActor, path, nameof(StartSpawnEntityActor));
            Require((nint)TryDespawnActorForEntity, path, nameof(TryDespawnActorForEntity));
            Require((nint)GetEntityActor, path, nameof(GetEntityActor));
            Require((nint)SetEntityActor, path, nameof(SetEntityActor));
            Require((nint)ClearEntityActor, path, nameof(ClearEntityActor));
            Require((nint)GetEntityRefId, path, nameof(GetEntityRefId));
            Require((nint)GetEntityStatus, path, nameof(GetEntityStatus));
            Require((nint)DisableRef, path, nameof(DisableRef));
            Require((nint)BringRef, path, nameof(BringRef));
            Require((nint)KeepActorOnDelete, path, nameof(KeepActorOnDelete));
            Require((nint)TakeKeptRefId, path, nameof(TakeKeptRefId));
            Require((nint)ForgetKeptActor, path, nameof(ForgetKeptActor));
            Require((nint)KeepRef, path, nameof(KeepRef));
        }

        private static void Require(nint pointer, string path, string name) {
            if (pointer == 0) throw new InvalidOperationException($"{path}.{name} is null");
        }
    }
}
