/*
 * Copies another client's networked AI package queue onto the matching local entity during
 * gameplay levels. Each update first rebuilds a lookup from server ref ids to local ref ids. It
 * then translates every queue entry's target and location into local ref ids and stores the list
 * with the queue's last sequence number. The lookup and one intent buffer are shared by all
 * entities in a pass.
 */
using OblivionMpCSharpMod.ECS.Components;
using OblivionMpCSharpMod.ECS.Values;
using OblivionMpCSharpMod.Interop.Systems;
using BraviLor.Api.ECS.Components;
using BraviLor.Api.ECS.Worlds;
using BraviLor.Api.Mapping.Data;
using BraviLor.Api.Multiplayer.ECS.Managers;
using BraviLor.Native.Container;
using BraviLor.Relay.Common.Oblivion;
using BraviLor.Relay.Common.Oblivion.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Values;
using Friflo.Engine.ECS;
using Microsoft.Extensions.Logging;

namespace OblivionMpCSharpMod.ECS.Systems;

/// <summary>
/// Replicates another client's AI package queue onto the local actor shadow. Server-assigned target and
/// location ids are translated to the local RefIDs of the matching entities.
/// </summary>
internal class AiSyncSystem : NativeQuerySystem<
    MappingComponent<nint>,
    LocalRefIdComponent,
    AiIntentComponent,
    LocalAiIntentComponent,
    AiStateComponent>
{
    private OblivionMpEventBus _eventBus;
    private IComponentFieldMappingRegistry _mappedFieldRegistry;
    private INetworkedEntityManager _netManager;
    private readonly ArchetypeQuery<RefIdComponent, LocalRefIdComponent> _refIds;
    /// <summary>
    /// Rebuilt on every update and holds only server-assigned ids, each mapped to the local ref id
    /// of the entity that carries it.
    /// </summary>
    private readonly Dictionary<uint, uint> _localRefIdByServerRefId;
    /// <summary>
    /// Scratch buffer reused for every entity, starting with room for 8 entries; it holds only the
    /// entries of the entity translated last.
    /// </summary>
    private NativeList<LocalAiIntentEntry> _localIntents;

    public AiSyncSystem(
        OblivionMpEventBus eventBus,
        IComponentFieldMappingRegistry mappedField,
        INetworkedEntityManager netManager,
        Store world,
        ILogger logger) : base(logger)
    {
        _eventBus = eventBus;
        _mappedFieldRegistry = mappedField;
        _netManager = netManager;
        _refIds = world.Query<RefIdComponent, LocalRefIdComponent>();
        _localRefIdByServerRefId = [];
        _localIntents = new NativeList<LocalAiIntentEntry>(8);
    }

    protected override void OnUpdateGroup()
    {
        if (_eventBus.IsGameplayLevel) {
            base.OnUpdateGroup();
        }
    }

    /// <summary>
    /// Order matters: SyncNetworkedToLocal reads the lookup that CollectServerRefIds fills, and the
    /// base update runs only after local intents are set.
    /// </summary>
    protected override void OnUpdate()
    {
        CollectServerRefIds();
        SyncNetworkedToLocal();
        base.OnUpdate();
    }

    private void CollectServerRefIds()
    {
        // Cleared first so the ids of entities gone since the last update no longer resolve.
        _localRefIdByServerRefId.Clear();

        _refIds.ForEachEntity((ref RefIdComponent refId, ref LocalRefIdComponent localRefId, Entity _) => {
            if (OblivionRefIds.IsServerAssigned(refId.RefId)) {
                _localRefIdByServerRefId[refId.RefId] = localRefId.RefId;
            }
        });
    }

    private void SyncNetworkedToLocal()
    {
        Query.ForEachEntity((ref MappingComponent<nint> _, ref LocalRefIdComponent _,
                                ref AiIntentComponent intents,
                                ref LocalAiIntentComponent local,
                                ref AiStateComponent _, Entity entity) =>
        {
            if (!_mappedFieldRegistry.CanLoadFromGame<AiStateComponent>(entity, out _)) {
                return;
            }

            // A queue that fails to translate leaves the local intents as they were for this
            // update; it is tried again on the next update.
            if (!TryTranslate(intents)) {
                return;
            }

            local.SetIntents(_localIntents, intents.LastSeq);
        });
    }

    /// <summary>
    /// Returns false as soon as any entry's target or location cannot be resolved, so an entity
    /// gets either its whole queue or nothing.
    /// </summary>
    private bool TryTranslate(in AiIntentComponent intents)
    {
        _localIntents.Clear();
        for (var idx = 0; idx < intents.QueueCount; idx++) {
            var src = intents.GetQueue(idx);
            if (!TryResolveRefId(src.TargetEntity, src.TargetRefId, out var targetRefId)
             || !TryResolveRefId(src.LocationEntity, src.LocationRefId, out var locationRefId)) {
                return false;
            }

            _localIntents.Add(new LocalAiIntentEntry {
                Seq = src.Seq,
                PackageType = src.PackageType,
                TargetRefId = targetRefId,
                TargetPosition = src.TargetPosition,
                LocationRefId = locationRefId,
                LocationPosition = src.LocationPosition,
                Radius = src.Radius,
                Flags = src.Flags,
            });
        }

        return true;
    }

    /// <summary>
    /// A set network id wins; otherwise a non-server-assigned id is already local and passes
    /// through; otherwise the lookup is used. Unknown targets give 0 but still succeed, so the
    /// entry is kept without a ref id. A server id missing from the lookup yields 0 and true, while
    /// a spawned networked entity without LocalRefIdComponent yields 0 and false, which rejects the
    /// whole queue.
    /// </summary>
    private bool TryResolveRefId(BraviLor.Api.Multiplayer.ECS.Values.NetworkId entityNetId, uint serverRefId, out uint localRefId)
    {
        if (entityNetId != default) {
            if (!_netManager.TryGetEntityByNetworkId(entityNetId, out var entity)) {
                localRefId = 0; // Named target not spawned locally yet.
                return true;
            }

            localRefId = entity.Value.TryGetComponent(out LocalRefIdComponent localRef) ? localRef.RefId : 0;
            return localRefId != 0;
        }

        if (!OblivionRefIds.IsServerAssigned(serverRefId)) {
            localRefId = serverRefId;
            return true;
        }

        if (!_localRefIdByServerRefId.TryGetValue(serverRefId, out localRefId)) {
            return true;
        }

        return localRefId != 0;
    }
}
