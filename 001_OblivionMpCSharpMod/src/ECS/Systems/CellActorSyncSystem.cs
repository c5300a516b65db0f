/*
 * Every tenth update during a gameplay level, walks the networked entities that carry a ref id, a
 * sync flag, a pawn mapping and metadata, and keeps each one linked to at most one native actor.
 * Disabled entities let go of their actor and have their local ref hidden. Unsynced entities in a
 * discovered cell are either materialized from their base form, linked to the actor that owns
 * their local ref, or have that actor brought in. Synced entities are remapped when their local
 * ref now resolves to a different actor. Per-entity sets keep warnings and bring requests to one
 * each and are pruned of entities not seen in the pass, after which the local refs held by enabled
 * entities go to the cell discovery manager.
 */
using System.Numerics;
using Friflo.Engine.ECS;
using Friflo.Engine.ECS.Systems;
using Microsoft.Extensions.Logging;
using OblivionMpCSharpMod.ECS.Components;
using OblivionMpCSharpMod.ECS.Managers;
using OblivionMpCSharpMod.ECS.Registry;
using OblivionMpCSharpMod.ECS.Values;
using OblivionMpCSharpMod.State;
using BraviLor.Api.ECS.Components;
using BraviLor.Api.ECS.Worlds;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Api.Multiplayer.ECS.Values;
using BraviLor.Relay.Common.Oblivion;
using BraviLor.Relay.Common.Oblivion.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Values;
using BraviLor.SDK.Client.Relay.State;

namespace OblivionMpCSharpMod.ECS.Systems;

/// <summary>
/// Links networked entities with their native actors in the cell.
/// </summary>
internal partial class CellActorSyncSystem : QuerySystem<RefIdComponent, LocalSyncedComponent, MappingComponent<nint>, MetadataComponent> {
    /// <summary>
    /// The pass runs once per this many gameplay-level updates.
    /// </summary>
    private const ulong TickInterval = 10;
    private ulong tickCounter;
    private readonly OblivionMpEventBus _eventBus;
    private readonly ILogger _logger;
    private readonly TesUeRegistry _tesUeRegistry;
    private readonly OblivionMpEntityActorState _entityActorState;
    private readonly CellDiscoveryManager _cellDiscovery;
    private readonly DynamicFormRegistry _dynamicFormRegistry;
    private readonly ClientOwnershipManager _clientOwnership;
    private readonly ClientOblivionMpArchetypeRegistration _archetypes;
    /// <summary>
    /// Finds entities by the pawn stored in their mapping component, so IsPawnTaken can see who
    /// else already holds an actor.
    /// </summary>
    private readonly ComponentIndex<MappingComponent<nint>, nint> _entitiesByPawn;
    /// <summary>
    /// Rebuilt every pass: the local (non-zero, not server-assigned) ref ids of enabled entities,
    /// handed to NotifyUnmappedActors at the end.
    /// </summary>
    private readonly HashSet<uint> _refIdsWithEntities = [];
    /// <summary>
    /// Rebuilt every pass; entries in the four sets below whose entity is not in here are removed
    /// after the pass.
    /// </summary>
    private readonly HashSet<NetworkId> _entitiesSeen = [];
    /// <summary>
    /// These four sets make a warning, a bring request or a hide happen once per entity; an entry
    /// is also dropped when its entity links, becomes enabled again or stops clearing the pawn
    /// check.
    /// </summary>
    private readonly HashSet<NetworkId> _missingActorWarned = [];
    private readonly HashSet<NetworkId> _entitiesBrought = [];
    private readonly HashSet<NetworkId> _entitiesHidden = [];
    private readonly HashSet<NetworkId> _pawnTakenWarned = [];
    /// <summary>
    /// Built once and reused by every RemoveWhere after the pass, instead of a new lambda each
    /// time.
    /// </summary>
    private readonly Predicate<NetworkId> _notSeen;

    public CellActorSyncSystem(
        OblivionMpEventBus eventBus,
        ILogger logger,
        TesUeRegistry tesUeRegistry,
        OblivionMpEntityActorState entityActorState,
        DynamicFormRegistry dynamicFormRegistry,
        CellDiscoveryManager cellDiscovery,
        ClientOwnershipManager clientOwnership,
        ClientOblivionMpArchetypeRegistration archetypes,
        Store world
    ) {
        _eventBus = eventBus;
        _logger = logger;
        _tesUeRegistry = tesUeRegistry;
        _entityActorState = entityActorState;
        _dynamicFormRegistry = dynamicFormRegistry;
        _cellDiscovery = cellDiscovery;
        _clientOwnership = clientOwnership;
        _archetypes = archetypes;
        _entitiesByPawn = world.ComponentIndex<MappingComponent<nint>, nint>();
        _notSeen = netId => !_entitiesSeen.Contains(netId);
    }

    protected override void OnUpdate() {
        if (!_eventBus.IsGameplayLevel) return;
        // Post-increment tests the old value, so the first gameplay update runs the pass, then
        // updates 10, 20 and so on; updates outside a gameplay level return earlier and do not
        // advance the counter.
        if (tickCounter++ % TickInterval != 0) return;

        // Cleared first so both sets describe only the entities walked in this pass.
        _refIdsWithEntities.Clear();
        _entitiesSeen.Clear();

        Query.ForEachEntity((ref RefIdComponent refIdComp,
                             ref LocalSyncedComponent localSyncedComp,
                             ref MappingComponent<nint> mappingComp,
                             ref MetadataComponent metadataComp,
                             Entity entity) => {
            _entitiesSeen.Add(metadataComp.NetId);

            // Zero and server-assigned refs are not local game refs, and disabled entities give up
            // their refs, so none of these is reported.
            var disabled = IsDisabled(entity);
            if (refIdComp.RefId != 0 && !OblivionRefIds.IsServerAssigned(refIdComp.RefId) && !disabled)
                _refIdsWithEntities.Add(refIdComp.RefId);

            // A disabled entity is detached and its ref hidden, and skips all linking below.
            if (disabled) {
                LetGoOfActor(entity, ref localSyncedComp, in metadataComp);
                HideRef(refIdComp.RefId, metadataComp.NetId);
                return;
            }
            // Once the entity is enabled again, a later disable will hide its ref again.
            _entitiesHidden.Remove(metadataComp.NetId);

            if (!localSyncedComp.IsSynced) {
                // Until the entity's scope cell is discovered there is nothing to link to, so it
                // is retried on a later pass.
                if (!IsCellDiscovered(entity)) return;

                var refId = refIdComp.RefId;
                if (refId == 0 || OblivionRefIds.IsServerAssigned(refId)) { // No local ref to link, materialize the entity from its base form.
                    Materialize(entity, ref localSyncedComp, ref mappingComp, in metadataComp);
                    return;
                }

                // A zero result means no actor currently owns this ref.
                var actor = _tesUeRegistry.FindOwner(refId);
                if (actor == nint.Zero) {
                    if (_missingActorWarned.Add(metadataComp.NetId)) // Could be an inactive actor, or it comes at a later frame.
                        _logger.LogWarning("No actor found for entity {NetId} with RefId {RefId:X}. Cannot sync entity.", metadataComp.NetId, refId);

                    // Bring the actor once, but not for entities leaving through a door
                    // and not for activators.
                    if (   !IsLeavingThroughDoor(entity, in metadataComp)
                        // Only exception, otherwise we will flood the engine with BringRef requests trying to bring all default activators.
                        && metadataComp.Archetype != _archetypes.ActivatorArchetype
                        && _entitiesBrought.Add(metadataComp.NetId))
                        BringRef(entity, refId);
                    return;
                }

                // Linked now, so a later loss of the actor warns and brings once more.
                _missingActorWarned.Remove(metadataComp.NetId);
                _entitiesBrought.Remove(metadataComp.NetId);
                // Stays unsynced while another entity holds the actor, and is checked again next
                // pass.
                if (IsPawnTaken(actor, entity, in metadataComp, refId)) return; // Actor belongs to another networked entity.

                // This is the first link to the actor, so the actor's position is authoritative.
                if (entity.HasComponent<TransformComponent>())
                    entity.GetComponent<TransformComponent>().ClearApiFlag();

                // The mapping, the local ref and the sync flag are set before the actor state is
                // told, so it sees a fully linked entity.
                entity.Set(new MappingComponent<nint>(actor));
                SetLocalRefId(entity, refId);
                localSyncedComp.IsSynced = true;
                _entityActorState.SetEntityActor(entity, actor, refId, wasKept: false);
                _logger.LogDebug("Mapped networked entity {NetId} to local actor for refId={RefId:X}.", metadataComp.NetId, refId);
            } else { // Synced entities are not forced back to their network-assigned refId. Local actor refs matter.
                // Prefers the network ref when it is a local one, else the stored local ref; for
                // example a server-assigned RefId with LocalRefId 0x1234 checks 0x1234, and with
                // no local ref component the result is 0 and nothing is checked.
                var localRefId = refIdComp.RefId != 0 && !OblivionRefIds.IsServerAssigned(refIdComp.RefId) ? refIdComp.RefId : GetLocalRefId(entity);
                if (localRefId == 0) return;

                var liveOwner = _tesUeRegistry.FindOwner(localRefId);
                // Nothing changes when no actor owns the ref, when it is the actor already mapped,
                // or when another entity holds it.
                if (liveOwner == nint.Zero || liveOwner == mappingComp.GameObject || IsPawnTaken(liveOwner, entity, in metadataComp, localRefId))
                    return;

                // The old actor is detached before the new one is registered, so the entity is
                // never recorded against two actors.
                _entityActorState.ClearEntityActor(entity);
                entity.Set(new MappingComponent<nint>(liveOwner));
                SetLocalRefId(entity, localRefId);
                _entityActorState.SetEntityActor(entity, liveOwner, localRefId, wasKept: false);
                _logger.LogInformation("Entity {NetId} refId={RefId:X} was paired to a new actor, remapped.", metadataComp.NetId, localRefId);
            }
        });

        // Drops one-shot entries for entities that no longer match the query.
        _missingActorWarned.RemoveWhere(_notSeen);
        _entitiesBrought.RemoveWhere(_notSeen);
        _entitiesHidden.RemoveWhere(_notSeen);
        _pawnTakenWarned.RemoveWhere(_notSeen);

        _cellDiscovery.NotifyUnmappedActors(_refIdsWithEntities);
    }

    /// <summary>
    /// Detaches by actor status: Pending or Despawned have nothing to detach, Attached leaves the
    /// actor in the world and zeroes the mapping, Spawned despawns it, and any other status throws;
    /// in the two detaching cases the entity is marked unsynced so it is relinked once enabled
    /// again.
    /// </summary>
    private void LetGoOfActor(Entity entity, ref LocalSyncedComponent localSyncedComp, in MetadataComponent metadataComp) {
        var status = _entityActorState.GetEntityStatus(entity);
        switch (status) {
            case OblivionMpEntityActorState.StatusKind.Pending or OblivionMpEntityActorState.StatusKind.Despawned:
                // Nothing to detach.
                return;
            case OblivionMpEntityActorState.StatusKind.Attached:
                // Let the actor go. It stays in the world.
                _entityActorState.ClearEntityActor(entity);
                entity.Set(new MappingComponent<nint>(nint.Zero));
                break;
            case OblivionMpEntityActorState.StatusKind.Spawned:
                _entityActorState.DespawnActorForExistingEntity(entity, ref entity.GetComponent<LocalRefIdComponent>());
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(status), status, "Unhandled entity actor status.");
        }

        localSyncedComp.IsSynced = false;
        _logger.LogInformation("Entity {NetId} is disabled, let go of its actor", metadataComp.NetId);
    }

    /// <summary>
    /// Disables the entity's local ref once, unless the ref is unset or server-assigned.
    /// </summary>
    private void HideRef(uint refId, NetworkId netId) {
        // The set is only touched when the ref is a local one, and a failed Add means the ref was
        // already hidden for this entity.
        if (refId == 0 || OblivionRefIds.IsServerAssigned(refId) || !_entitiesHidden.Add(netId))
            return;

        _logger.LogDebug("Entity {NetId} is disabled, hiding its ref {RefId:X}", netId, refId);
        _entityActorState.DisableRef(refId);
    }

    /// <summary>
    /// An entity without a PresenceComponent counts as enabled.
    /// </summary>
    private static bool IsDisabled(Entity entity) {
        return entity.TryGetComponent<PresenceComponent>(out var presence) && presence.IsDisabled;
    }

    /// <summary>
    /// Asks for the actor of the ref to be brought, passing the entity's position when it has one.
    /// </summary>
    private void BringRef(Entity entity, uint refId) {
        var hasTransform = entity.TryGetComponent<TransformComponent>(out var transform);
        // Without a transform, a default (zero) position is passed along with false, so the
        // position can be told apart from a real one.
        _entityActorState.BringRef(refId, hasTransform ? transform.Position : default, hasTransform);
    }

    /// <summary>
    /// Whether the entity has left through a door and is not owned by this client.
    /// </summary>
    private bool IsLeavingThroughDoor(Entity entity, in MetadataComponent metadataComp) {
        return entity.TryGetComponent<DoorFollowComponent>(out var doorFollow) &&
               doorFollow.Result == DoorFollowResult.Left && !_clientOwnership.OwnsEntity(metadataComp);
    }

    /// <summary>
    /// Chooses by actor status: Despawned takes back a kept actor or starts a spawn, Pending waits,
    /// Attached or Spawned marks the entity synced once its mapping has an object, and any other
    /// status throws.
    /// </summary>
    private void Materialize(Entity entity,
        ref LocalSyncedComponent localSyncedComp,
        ref MappingComponent<nint> mappingComp,
        in MetadataComponent metadataComp
    ) {
        var status = _entityActorState.GetEntityStatus(entity);
        switch (status) {
            case OblivionMpEntityActorState.StatusKind.Despawned:
                if (TryTakeBackKeptActor(entity, ref localSyncedComp, in metadataComp))
                    return;
                StartMaterialization(entity, in metadataComp);
                break;
            case OblivionMpEntityActorState.StatusKind.Pending:
                // No actor to link yet.
                break;
            case OblivionMpEntityActorState.StatusKind.Attached or OblivionMpEntityActorState.StatusKind.Spawned:
                // The actor is known to the state but not yet mapped, so the entity stays unsynced
                // and is checked again next pass.
                if (mappingComp.GameObject == nint.Zero) return;
                localSyncedComp.IsSynced = true;
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(status), status, "Unhandled entity actor status.");
        }
    }

    /// <summary>
    /// Links a respawning entity to the actor kept from its previous life, if that actor still has a pawn.
    /// </summary>
    private bool TryTakeBackKeptActor(Entity entity,
        ref LocalSyncedComponent localSyncedComp,
        in MetadataComponent metadataComp) {
        // A summon owned by another client does not take back a kept actor.
        if (entity.HasComponent<SummonedByComponent>() && !_clientOwnership.OwnsEntity(metadataComp))
            return false;

        var refId = entity.GetComponent<RefIdComponent>().RefId;
        var keptRefId = _entityActorState.TakeKeptRefId(refId);
        // Zero means no actor was kept for this ref, so a new one is materialized instead.
        if (keptRefId == 0) return false;

        var actor = _tesUeRegistry.FindOwner(keptRefId);
        if (actor == nint.Zero) {
            _logger.LogWarning("Entity {NetId} had its actor refId={RefId:X} kept, but it has no pawn any more, materializing a new one.",
                metadataComp.NetId, keptRefId);
            return false;
        }

        // wasKept true tells the actor state this is a reused actor rather than a fresh link.
        _entityActorState.SetEntityActor(entity, actor, keptRefId, wasKept: true);
        entity.Set(new MappingComponent<nint>(actor));
        SetLocalRefId(entity, keptRefId);
        localSyncedComp.IsSynced = true;

        _logger.LogInformation("Entity {NetId} took back its kept actor refId={RefId:X} instead of materializing a new one.",
            metadataComp.NetId, keptRefId);
        return true;
    }

    /// <summary>
    /// Materializing and FormEntityNotFound spawn nothing and leave the entity unsynced, so a later
    /// pass tries again; Materialized spawns from the local form with level 0 and a stack of 1 when
    /// those components are absent.
    /// </summary>
    private void StartMaterialization(Entity entity, in MetadataComponent metadataComp) {
        var baseId = entity.GetComponent<BaseIdComponent>().BaseId;
        var lookup = _dynamicFormRegistry.TryGetLocalFormId(baseId, out var localFormId);
        switch (lookup) {
            case DynamicFormLookupResult.Materializing:
                break;
            case DynamicFormLookupResult.FormEntityNotFound:
                _logger.LogError("No form entity {NetworkFormId} here, not materializing entity {NetId}.", baseId,
                    metadataComp.NetId);
                break;
            case DynamicFormLookupResult.Materialized:
                // Taken by reference so ClearApiFlag below changes the stored component.
                ref var transform = ref entity.GetComponent<TransformComponent>();
                ushort level = entity.TryGetComponent<LevelComponent>(out var levelComp) ? levelComp.Level : (ushort)0;
                var stackCount = entity.TryGetComponent<StackCountComponent>(out var stackCountComp) ? stackCountComp.Count : 1;
                _entityActorState.StartSpawnEntityActor(entity, localFormId, stackCount, transform.Position,
                    transform.Rotation, level);
                transform.ClearApiFlag(); // The transform has been handed to the spawn.
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(lookup), lookup, "Unhandled dynamic form lookup result.");
        }
    }
    
    /// <summary>
    /// Whether another entity already holds the actor, so two entities never drive one actor. Warned
    /// about once per entity, until it links or leaves.
    /// </summary>
    private bool IsPawnTaken(nint pawn, Entity entity, in MetadataComponent metadataComp, uint refId) {
        // Returns true on the first holder other than this entity; the entity itself holding the
        // pawn does not count.
        foreach (var holder in _entitiesByPawn[pawn]) {
            if (holder == entity) continue;
            if (_pawnTakenWarned.Add(metadataComp.NetId))
                _logger.LogWarning("Actor 0x{Pawn:X} of refId={RefId:X} is held by entity {Holder}, not linking entity {NetId} to it.",
                    pawn, refId, holder, metadataComp.NetId);
            return true;
        }

        // Free again, so a later conflict warns once more.
        _pawnTakenWarned.Remove(metadataComp.NetId);
        return false;
    }

    private static uint GetLocalRefId(Entity entity) {
        // Zero when the entity has no local ref component.
        return entity.HasComponent<LocalRefIdComponent>() ? entity.GetComponent<LocalRefIdComponent>().RefId : 0;
    }

    private static void SetLocalRefId(Entity entity, uint refId) {
        // Without a LocalRefIdComponent the local ref is not stored.
        if (entity.HasComponent<LocalRefIdComponent>())
            entity.GetComponent<LocalRefIdComponent>().RefId = refId;
    }
    
    /// <summary>
    /// Whether the entity is in scope of a cell that has been discovered.
    /// </summary>
    private static bool IsCellDiscovered(Entity entity) {
        // False when the entity has no scope, its scope entity is default, or that cell has no
        // discovery component.
        if (!entity.HasComponent<InScopeComponent>()) return false;
        var cellEntity = entity.GetComponent<InScopeComponent>().ScopeEntity;
        return cellEntity != default &&
               cellEntity.HasComponent<CellDiscoveryComponent>() &&
               cellEntity.GetComponent<CellDiscoveryComponent>().IsDiscovered;
    }
}
