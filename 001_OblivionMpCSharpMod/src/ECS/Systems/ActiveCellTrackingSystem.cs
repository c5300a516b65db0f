/*
 * Tracks which remote entities should have a game actor, based on the cell they are in. On each
 * update during a gameplay level, it checks every entity that has all five queried components
 * against the local player's active cell and the entity's actor status. It then starts a spawn,
 * despawns the actor or does nothing. After the pass it calls entityActorState.Update(). The local
 * player's own main character and entities marked LocalSyncedComponent are left alone.
 */
using Friflo.Engine.ECS;
using Friflo.Engine.ECS.Systems;
using Microsoft.Extensions.Logging;
using OblivionMpCSharpMod.ECS.Components;
using OblivionMpCSharpMod.ECS.Registry;
using OblivionMpCSharpMod.State;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Values;
using BraviLor.SDK.Client.Relay.State;

namespace OblivionMpCSharpMod.ECS.Systems;

internal class ActiveCellTrackingSystem(
    OblivionMpEventBus eventBus,
    ClientOwnershipManager clientOwnershipManager,
    OblivionMpEntityActorState entityActorState,
    LocalPlayerCellTrackingSystem localPlayerCellTrackingSystem,
    DynamicFormRegistry dynamicFormRegistry,
    TesUeRegistry tesUeRegistry,
    ILogger logger
) : QuerySystem<MetadataComponent, ParentCellComponent, TransformComponent, LocalRefIdComponent, BaseIdComponent>
{
    protected override void OnUpdate()
    {
        // Outside a gameplay level, neither the entity pass nor entityActorState.Update() runs.
        if (!eventBus.IsGameplayLevel)
            return;

        Query.ForEachEntity(OnEntityUpdate);

        // This runs after the entity pass, so every spawn or despawn requested this frame has
        // already been made when the state is updated.
        entityActorState.Update();
    }

    /// <summary>Main entity actor spawn/despawn tracking logic</summary>
    private void OnEntityUpdate(
        ref MetadataComponent metaComp, 
        ref ParentCellComponent parentCellComp,
        ref TransformComponent transComp,
        ref LocalRefIdComponent refIdComp,
        ref BaseIdComponent baseIdComp, 
        Entity entity
    )
    {
        // Both conditions are needed to skip an entity: an owned entity without
        // MainCharacterComponent is still tracked.
        if (clientOwnershipManager.OwnsEntity(metaComp)
            && entity.HasComponent<MainCharacterComponent>())
            return;

        // Entities carrying LocalSyncedComponent are skipped whoever owns them.
        if (entity.HasComponent<LocalSyncedComponent>())
            return;

        var parentCellMatch = localPlayerCellTrackingSystem.IsInActiveCell(
            parentCellComp.Kind,
            parentCellComp.X,
            parentCellComp.Y
        );
        // Any status other than Despawned counts as "not despawned", including Spawned and any
        // in-between status.
        var actorNotDespawned = entityActorState.GetEntityStatus(entity) != OblivionMpEntityActorState.StatusKind.Despawned;

        // The lost-pawn check comes before the spawn and despawn table and returns early. If the
        // status then reads Despawned, a later pass in an active cell takes the spawn branch and
        // spawns the actor again.
        if (parentCellMatch && actorNotDespawned && HasLostPawn(entity, ref refIdComp, in metaComp))
        {
            entityActorState.DespawnActorForExistingEntity(entity, ref refIdComp);
            return;
        }

        // Actor spawn logic
        if (parentCellMatch && !actorNotDespawned)
        {
            // the base form may be a dynamic one, so its local id has to be resolved first
            DynamicFormLookupResult lookup = dynamicFormRegistry.TryGetLocalFormId(
                baseIdComp.BaseId,
                out uint localFormId
            );
            // Only Materialized spawns. Materializing returns with the status still Despawned, so
            // the entity is retried on each update. FormEntityNotFound also returns, so its error
            // is logged again on every pass while it persists.
            switch (lookup)
            {
                case DynamicFormLookupResult.Materializing:
                    logger.LogDebug(
                        "Base form {NetworkFormId} is still being materialized here, not spawning its actor yet",
                        baseIdComp.BaseId
                    );
                    return;

                case DynamicFormLookupResult.FormEntityNotFound:
                    logger.LogError("No form entity {NetworkFormId} here, not spawning its actor", baseIdComp.BaseId);
                    return;

                case DynamicFormLookupResult.Materialized:
                    // Each entity requests exactly one actor, and the creation reason is passed as
                    // the constant 0.
                    const int count = 1;
                    const int creationReason = 0;
                    entityActorState.StartSpawnEntityActor(
                        entity,
                        localFormId,
                        count,
                        transComp.Position,
                        transComp.Rotation,
                        creationReason
                    );
                    return;
                default:
                    // Any lookup value without a case throws here, so a new
                    // DynamicFormLookupResult member needs its own case.
                    throw new ArgumentOutOfRangeException(
                        nameof(lookup),
                        lookup,
                        "Unhandled dynamic form lookup result"
                    );
            }
        }

        // Actor despawn logic
        if (!parentCellMatch && actorNotDespawned)
        {
            // The four cases are: active cell and despawned spawns; inactive cell and not
            // despawned despawns; the other two do nothing.
            entityActorState.DespawnActorForExistingEntity(entity, ref refIdComp);
        }
    }

    /// <summary>
    /// Returns true only when RefId is nonzero, the status is Spawned, the mapped GameObject is
    /// nonzero, and FindOwner(RefId) gives a different pointer. For example, mapped 0x1000 with
    /// owner 0x2000, or with owner 0, returns true; owner 0x1000 returns false.
    /// </summary>
    private bool HasLostPawn(Entity entity, ref LocalRefIdComponent refIdComp, in MetadataComponent metaComp)
    {
        if (refIdComp.RefId == 0
            || entityActorState.GetEntityStatus(entity) != OblivionMpEntityActorState.StatusKind.Spawned)
            return false;

        var mappedActor = entity.GetComponent<BraviLor.Api.ECS.Components.MappingComponent<nint>>().GameObject;
        if (mappedActor == nint.Zero)
            return false;

        var pawn = tesUeRegistry.FindOwner(refIdComp.RefId);
        if (pawn == mappedActor)
            return false;
        else
        {
            logger.LogWarning( "Entity {NetId} refId={RefId:X} lost its pawn 0x{Mapped:X}, the ref now has 0x{Pawn:X}, despawning it to spawn it again.",
                metaComp.NetId, refIdComp.RefId, mappedActor, pawn
            );
            return true;
        }
    }

}
