using System.Numerics;
using System.Runtime.CompilerServices;
using Friflo.Engine.ECS;
using Microsoft.Extensions.Logging;
using OblivionMpCSharpMod.ECS.Components;
using OblivionMpCSharpMod.ECS.Registry;
using OblivionMpCSharpMod.ECS.Values;
using BraviLor.Api.Attributes;
using BraviLor.Api.ECS.Components;
using BraviLor.Api.ECS.Worlds;
using BraviLor.Api.Idents;
using BraviLor.Api.Interop;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Api.Multiplayer.ECS.Values;
using BraviLor.Relay.Common.Oblivion.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Values;
using BraviLor.SDK.Client.Relay.State;

namespace OblivionMpCSharpMod.State;

/// <summary>
/// The game actors behind networked entities: spawns and despawns them, attaches existing actors,
/// and keeps actors the game must not delete with their entity. The game holds the actors; this
/// side follows the spawns it started until the game reports how they ended.
/// </summary>
internal partial class OblivionMpEntityActorState {

    /// <summary>
    /// Where an entity's actor stands, as the game reports it. Despawned is also the answer for an
    /// entity the game knows nothing of.
    /// </summary>
    public enum StatusKind {
        Despawned,
        /// <summary>A spawn was started and the actor does not exist yet.</summary>
        Pending,
        /// <summary>The actor was spawned for the entity.</summary>
        Spawned,
        /// <summary>An actor already in the world was attached to the entity.</summary>
        Attached,
    }

    private readonly ILogger _logger;
    /// <summary>
    /// Entities whose spawn was started and not yet seen to end; <see cref="Update"/> follows them.
    /// </summary>
    private readonly List<Entity> _pendingEntities;
    private NativeBinding _binding;

    public OblivionMpEntityActorState(ILogger logger) {
        _logger = logger;
        _pendingEntities = new List<Entity>();
    }

    public unsafe nint GetLocalPlayerPawn() => _binding.GetLocalPlayerPawn(_binding.Target);

    public unsafe uint GetLocalPlayerRefId() => _binding.GetLocalPlayerRefId(_binding.Target);

    public unsafe StatusKind GetEntityStatus(Entity entity) => _binding.GetEntityStatus(_binding.Target, entity.RawEntity);

    /// <summary>
    /// Asks the game to spawn an actor of the form for the entity. The actor arrives later:
    /// <see cref="Update"/> maps it to the entity once the game reports it spawned. A level of 0
    /// leaves the level to the form, which is also what a creation reason of 0 asks for.
    /// </summary>
    public unsafe void StartSpawnEntityActor(Entity entity, uint formId, int count, Vector3 position, float rotation, int level) {
        _binding.StartSpawnEntityActor(_binding.Target, entity.RawEntity, formId, count, position, rotation, level);
        _pendingEntities.Add(entity);
    }

    /// <summary>
    /// Ties an actor that exists in the game to the entity; wasKept tells the game the actor is one
    /// it kept from the entity's previous life.
    /// </summary>
    public unsafe void SetEntityActor(Entity entity, nint actor, uint refId, bool wasKept) {
        _binding.SetEntityActor(_binding.Target, entity.RawEntity, actor, refId, wasKept ? 1 : 0);
    }

    /// <summary>
    /// Unties the entity from its actor; the actor stays in the world.
    /// </summary>
    public unsafe void ClearEntityActor(Entity entity) {
        _binding.ClearEntityActor(_binding.Target, entity.RawEntity);
    }

    public unsafe void DisableRef(uint refId) {
        _binding.DisableRef(_binding.Target, refId);
    }

    /// <summary>
    /// Asks the game to bring the ref's actor here; the position is used only when positionMatters.
    /// </summary>
    public unsafe void BringRef(uint refId, Vector3 position, bool positionMatters) {
        _binding.BringRef(_binding.Target, refId, position, positionMatters ? 1 : 0);
    }

    /// <summary>
    /// The entity's actor outlives the entity: when the entity is deleted the game keeps the actor
    /// under the server ref id, for <see cref="TakeKeptRefId"/>.
    /// </summary>
    public unsafe void KeepActorOnDelete(Entity entity, uint serverRefId) {
        _binding.KeepActorOnDelete(_binding.Target, entity.RawEntity, serverRefId);
    }

    /// <summary>
    /// The local ref id of the actor kept under the server ref id, or 0 when none is; a kept actor
    /// is handed out once.
    /// </summary>
    public unsafe uint TakeKeptRefId(uint serverRefId) => _binding.TakeKeptRefId(_binding.Target, serverRefId);

    public unsafe void ForgetKeptActor(uint serverRefId) {
        _binding.ForgetKeptActor(_binding.Target, serverRefId);
    }

    /// <summary>
    /// Follows the spawns in progress: a spawned actor is mapped to its entity with its ref id, a
    /// spawn the game gave up on is dropped, and deleted entities are forgotten.
    /// </summary>
    public void Update() {
        _pendingEntities.RemoveAll(entity => entity.IsNull || !IsStillPending(entity));
    }

    private unsafe bool IsStillPending(Entity entity) {
        var status = GetEntityStatus(entity);
        switch (status) {
            case StatusKind.Pending:
                return true;
            case StatusKind.Spawned:
                var actor = _binding.GetEntityActor(_binding.Target, entity.RawEntity);
                var refId = _binding.GetEntityRefId(_binding.Target, entity.RawEntity);
                entity.Set(new MappingComponent<IntPtr>(actor));
                if (entity.HasComponent<LocalRefIdComponent>())
                    entity.GetComponent<LocalRefIdComponent>().RefId = refId;
                _logger.LogDebug("Spawned actor 0x{Actor:X} refId={RefId:X} for {Entity}.", actor, refId, entity);
                return false;
            default:
                _logger.LogWarning("The spawn of an actor for {Entity} ended without an actor ({Status}).", entity, status);
                return false;
        }
    }

    /// <summary>
    /// A spawn still in progress is cancelled by the same call, so the entity is no longer
    /// followed.
    /// </summary>
    private unsafe bool InternalTryDespawnActorForEntity(Entity entity) {
        _pendingEntities.Remove(entity);
        return _binding.TryDespawnActorForEntity(_binding.Target, entity.RawEntity) != 0;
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
    public unsafe partial struct NativeBinding {
        public void* Target;
        public delegate* unmanaged[Cdecl]<void*, nint> GetLocalPlayerPawn;
        public delegate* unmanaged[Cdecl]<void*, uint> GetLocalPlayerRefId;
        /// <summary>
        /// (target, actor, position, rotation): writes where the actor stands.
        /// </summary>
        public delegate* unmanaged[Cdecl]<void*, nint, Vector3*, float*, void> GetActorTransform;
        /// <summary>
        /// (target, entity, form id, count, position, rotation, level).
        /// </summary>
        public delegate* unmanaged[Cdecl]<void*, RawEntity, uint, int, Vector3, float, int, void> StartSpawnEntityActor;
        /// <summary>
        /// Non-zero when the entity had an actor, spawned or being spawned, and it is gone now.
        /// </summary>
        public delegate* unmanaged[Cdecl]<void*, RawEntity, int> TryDespawnActorForEntity;
        public delegate* unmanaged[Cdecl]<void*, RawEntity, nint> GetEntityActor;
        /// <summary>
        /// (target, entity, actor, ref id, was kept).
        /// </summary>
        public delegate* unmanaged[Cdecl]<void*, RawEntity, nint, uint, int, void> SetEntityActor;
        public delegate* unmanaged[Cdecl]<void*, RawEntity, void> ClearEntityActor;
        public delegate* unmanaged[Cdecl]<void*, RawEntity, uint> GetEntityRefId;
        public delegate* unmanaged[Cdecl]<void*, RawEntity, StatusKind> GetEntityStatus;
        public delegate* unmanaged[Cdecl]<void*, uint, void> DisableRef;
        /// <summary>
        /// (target, ref id, position, position matters).
        /// </summary>
        public delegate* unmanaged[Cdecl]<void*, uint, Vector3, int, void> BringRef;
        /// <summary>
        /// (target, entity, server ref id).
        /// </summary>
        public delegate* unmanaged[Cdecl]<void*, RawEntity, uint, void> KeepActorOnDelete;
        public delegate* unmanaged[Cdecl]<void*, uint, uint> TakeKeptRefId;
        public delegate* unmanaged[Cdecl]<void*, uint, void> ForgetKeptActor;
        public delegate* unmanaged[Cdecl]<void*, uint, void> KeepRef;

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
