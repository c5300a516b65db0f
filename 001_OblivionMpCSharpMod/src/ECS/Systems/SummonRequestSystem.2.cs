using System.Numerics;
using BraviLor.Api.ECS.Components;
using BraviLor.Api.ECS.Worlds;
using BraviLor.Api.Idents;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Api.Multiplayer.ECS.Values;
using BraviLor.Relay.Common.Oblivion;
using BraviLor.Relay.Common.Oblivion.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Values;
using BraviLor.Relay.Common.Oblivion.Rpc;
using BraviLor.SDK.Client.Relay.State;
using BraviLor.Api.Multiplayer.Client;
using OblivionMpCSharpMod.ECS.Components;
using OblivionMpCSharpMod.Logging;
using OblivionMpCSharpMod.State;
using Friflo.Engine.ECS.Systems;
using Friflo.Engine.ECS;
using System;
using System.Collections.Generic;
using BraviLor.Api.Attributes;
using System.Runtime.InteropServices;

namespace OblivionMpCSharpMod.ECS.Systems;

/// <summary>
/// Runs on every client. Sends this player's own summon requests and ends, and follows
/// every summon there is on the server, also other players'.
/// 
/// A summon that follows a player can later move to that
/// player's cell through a travel point: it then changes cell while staying the
/// same entity, with the same <see cref="SummonRequestData.RequestId"/> and the
/// same <see cref="SummonedByComponent.MasterRefId"/>. To tell this apart from a new
/// summon and from another player's summon that happens to use the same master reference,
/// a summon is recognised by its request id first, and the summon on the same actor is
/// used if the request id is new: then the rest of the request and the travel parts
/// are changed onto that entity, so there is only one.
/// </summary>
internal partial class SummonRequestSystem
    : QuerySystem<MetadataComponent, SummonedByComponent, MappingComponent<nint>, LocalRefIdComponent>
{
    [DeriveNativeBinding]
    public unsafe partial struct NativeBinding
    {
        public required nuint Target;

        // Takes the oldest summon request in the C++ outbox. Returns whether there was one.
        public required func* TakeRequest;

        // Takes the oldest summon end in the C++ outbox. Returns whether there was one.
        public required func* TakeEnded;

        // Forgets the local C++ summon record for a removed summoned entity, so a new C++ pointer reusing the same address becomes a new managed ref with its own id.
        public required func* Claim;

        // Forgets a summon that went away on its own, its local reference and its C++ record.
        public required func* Forget;

        // How a summoned actor's start hostility and target follow its player's in this area, and the actor in turn. Takes (isCreature, gameObject).
        public required func* ApplyPlayerSummonAggression;
    }

    private NativeBinding _binding = default;

    public void BindNative(NativeBinding binding)
    {
        binding.EnsureValid();
        _binding = binding;
    }

    public SummonRequestSystem(
        ClientState clientState,
        ClientOwnershipManager clientOwnership,
        OblivionMpEventBus eventBus,
        OblivionMpEntityActorState entityActorState,
        Store world,
        RpcHandlers rpc,
        IRelayClient relayClient
    )
    {
        _clientState = clientState;
        _clientOwnership = clientOwnership;
        _eventBus = eventBus;
        _entityActorState = entityActorState;
        _rpc = rpc;
        _relayClient = relayClient;

        _actors = world.Query<LocalRefIdComponent, RefIdComponent>();
        _characters = world.Query<MetadataComponent, MainCharacterComponent, ParentCellComponent>();
        _puppets = world.Query<MetadataComponent, MainCharacterComponent, LocalRefIdComponent>();
    }

    /// <summary>
    /// Used to tell apart a summon that moved cell from another player's summon that
    /// happens to use the same master reference and the same net id.
    /// </summary>
    private readonly Dictionary<NetworkId, uint> _claimedRefIdByNetId = [];

    /// <summary>
    /// Summons seen for the current update, to forget the copies that went away.
    /// </summary>
    private readonly HashSet<NetworkId> _ownedThisUpdate = [];

    private readonly HashSet<NetworkId> _seenThisUpdate = [];

    /// <summary>
    /// Summons whose start hostility and target already take the player's anger,
    /// until the copy goes away from this area.
    /// </summary>
    private readonly HashSet<NetworkId> _aggressionApplied = [];
    private readonly List<NetworkId> _lost = [];

    /// <summary>
    /// This player's own summons in the current update, seen and not yet seen.
    /// A summon that the game takes away and puts back while staying the same
    /// summon keeps its reference here, so it stays followed on this player's computer.
    /// </summary>
    private readonly Dictionary<uint, OwnSummon> _ownSummonsSeen = [];
    private readonly Dictionary<uint, OwnSummon> _ownSummonsLastUpdate = [];
    private readonly Dictionary<uint, OwnSummonInTransit> _ownSummonsInTransit = [];
    private readonly List<uint> _ownSummonsDone = [];

    /// <summary>
    /// The area where the summons under <see cref="_ownSummonsLastUpdate"/> were
    /// followed, to give up on a summon that does not come back in that area.
    /// </summary>
    private BraviLor.Api.Idents.AreaId? _ownSummonsArea;

    protected override void OnUpdate()
    {
        // Nothing runs until BindNative has stored a valid binding, so the outboxes are not
        // drained and no summons are followed before then.
        if (!_binding.IsValid) return;

        // The request and end outboxes are drained on every update, also outside a gameplay level,
        // so they do not pile up during loading.
        SendRequests();
        SendEnded();

        // The per-update sets below are only refilled during a gameplay level; outside one they
        // keep what the last gameplay update left.
        if (!_eventBus.IsGameplayLevel) return;

        _ownedThisUpdate.Clear();
        _seenThisUpdate.Clear();
        _ownSummonsSeen.Clear();
        Query.ForEachEntity((
            ref MetadataComponent meta,
            ref SummonedByComponent summonedBy,
            ref MappingComponent<nint> mapping,
            ref LocalRefIdComponent local,
            Entity entity) => Summoned(entity, local.RefId, mapping.GameObject, meta.NetId));

        // Order matters: ForgetGoneCopies and SettleOwnSummons compare against the sets that the
        // query pass just filled, so they must run after it.
        ForgetLost();
        ForgetGoneCopies();
        SettleOwnSummons();
    }

    private void TrackOwnSummon(Entity entity, uint localRefId, uint requestId)
    {
        var serverRefId = entity.GetComponent<RefIdComponent>().RefId;
        // The entity may be the same again, for example after leaving the
        // area and coming back, or after a summon that took it away puts it back.
        _ownSummonsSeen[localRefId] = new OwnSummon { ServerRefId = serverRefId, RequestId = requestId };

        // A summon already followed last update needs nothing more; the steps below run only when
        // it is new or back from transit.
        if (_ownSummonsLastUpdate.ContainsKey(localRefId))
            return;

        // Keep the actor too, for a summon that the game takes away and puts
        // back while staying the same summon: on this player's computer and,
        // with no actor here, on the others too.
        _entityActorState.KeepActorOnDelete(entity, serverRefId);

        // Seeing the entity again ends its transit, so SettleOwnSummons will not report it to the
        // server a second time.
        if (_ownSummonsInTransit.Remove(localRefId))
            Logging.Logging.LogInformation(
                $"Own summon refId={localRefId:X8} (request {requestId}) has its entity back");
    }

    /// <summary>
    /// Works out, at the end of each update of this system and only then, whether
    /// a summon of this player's is still followed: the one that disappears and
    /// comes back in the same update, after a summon that takes it away, counts as
    /// still followed, since the disappearance and the reappearance are one change
    /// at the end of the world update. A summon that stays away keeps its actor until
    /// its entity or its end comes; once this player is in another area than the one
    /// where it was lost, it is brought to this player's cell and sent to the server.
    /// </summary>
    private void SettleOwnSummons()
    {
        foreach (var (localRefId, ownSummon) in _ownSummonsLastUpdate)
        {
            // A summon seen this update, or already in transit, is not lost again; this keeps
            // LostInArea at the area of the first loss.
            if (_ownSummonsSeen.ContainsKey(localRefId) || _ownSummonsInTransit.ContainsKey(localRefId))
                continue;

            _ownSummonsInTransit[localRefId] = new OwnSummonInTransit
            {
                ServerRefId = ownSummon.ServerRefId,
                RequestId = ownSummon.RequestId,
                LostInArea = _ownSummonsArea
            };
            Logging.Logging.LogInformation(
                $"Own summon refId={localRefId:X8} (request {ownSummon.RequestId}) lost its entity, keeping its actor until the entity or the summon's end comes");
        }

        // The last-update set is replaced by this update's set, and not merged with it, so a
        // summon missing for one update is moved to transit exactly once.
        _ownSummonsLastUpdate.Clear();
        foreach (var (localRefId, ownSummon) in _ownSummonsSeen)
            _ownSummonsLastUpdate[localRefId] = ownSummon;

        // The area is only taken while own summons are seen, so an empty update keeps the area
        // where they were last followed.
        if (_ownSummonsSeen.Count > 0)
            _ownSummonsArea = _clientState.CurrentAreaId;

        if (_ownSummonsInTransit.Count == 0)
            return;

        var now = _clientState.CurrentAreaId;

        // Without a current area or a cell for the local player, the transit summons wait for a
        // later update.
        if (now is not { } area || !TryGetLocalPlayerCell(out var localCell))
            return;

        foreach (var localRefId in _ownSummonsInTransit.Keys)
        {
            ref var transit = ref CollectionsMarshal.GetValueRefOrNullRef(_ownSummonsInTransit, localRefId);
            // A summon is reported at most once, and only after this player has left the area
            // where it was lost, so one that comes back in that same area is never sent.
            if (transit.Reported || transit.LostInArea == area)
                continue;

            // The actor is brought to this player's cell first, like a creature coming
            // along on this player's computer, and then sent to the server.
            var cell = new FullCellId(area, localCell);
            // BringRef moves the actor locally before the server hears of it, so the reported cell
            // matches where the actor is.
            _entityActorState.BringRef(localRefId, default, positionMatters: false);
            Logging.Logging.LogInformation(
                $"Own summon refId={localRefId:X8} (request {transit.RequestId}) came along to {cell}, sending it to the server");
            _relayClient.Scheduler.Schedule(
                (_, rpc, cell0, serverRefId) => rpc.SendDiscoveredUnmappedActor(cell0, serverRefId),
                _rpc, cell, transit.ServerRefId);
            transit.Reported = true;
        }
    }

    private void ForgetOwnSummonInTransit(uint requestId)
    {
        // The keys are collected first and removed afterwards, because removing from a dictionary
        // while enumerating it throws.
        _ownSummonsDone.Clear();

        // Every transit entry with this request id is dropped, so one summon end clears all the
        // actors kept for it.
        foreach (var (localRefId, ownSummon) in _ownSummonsInTransit)
        {
            if (ownSummon.RequestId != requestId)
                continue;

            _entityActorState.ForgetKeptActor(ownSummon.ServerRefId);
            _ownSummonsDone.Add(localRefId);
        }

        foreach (var localRefId in _ownSummonsDone)
            _ownSummonsInTransit.Remove(localRefId);
    }

    private bool TryGetLocalPlayerCell(out CellId cell)
    {
        var found = false;
        var localCell = default(CellId);

        _characters.ForEachEntity((
            ref MetadataComponent meta,
            ref MainCharacterComponent _,
            ref ParentCellComponent parentCell,
            Entity _) =>
        {
            // Only the character this client owns counts. If several match, the last one wins.
            if (!_clientOwnership.OwnsEntity(meta))
                return;

            switch (parentCell.Kind)
            {
                case ParentCellKind.Exterior:
                    localCell = OblivionCellIds.Exterior(parentCell.X, parentCell.Y);
                    found = true;
                    break;
                case ParentCellKind.Interior:
                    // Every interior maps to the same cell id here; the area id is what tells
                    // interiors apart.
                    localCell = OblivionCellIds.Interior;
                    found = true;
                    break;
                case ParentCellKind.None:
                    break;
                default:
                    // A new parent cell kind fails loudly here instead of being taken for no cell.
                    throw new ArgumentOutOfRangeException(nameof(parentCell.Kind), parentCell.Kind, "Unhandled parent cell kind.");
            }
        });

        cell = localCell;
        return found;
    }

    private void ForgetGoneCopies()
    {
        _lost.Clear();
        // Aggression stays applied only while the copy is seen in an update; once it goes away, it
        // is applied again when it comes back.
        foreach (var netId in _aggressionApplied)
            if (!_seenThisUpdate.Contains(netId)) _lost.Add(netId);
        // Collected into _lost first, because a HashSet cannot be changed while it is enumerated.
        foreach (var netId in _lost)
            _aggressionApplied.Remove(netId);
    }

    private uint LocalRefIdOfMaster(in SummonedByComponent summonedBy)
    {
        // A player master is resolved through the local player or its puppet; a master that is not
        // a player is looked up by its server ref id.
        if (summonedBy.MasterPlayer != PlayerId.Invalid)
        {
            return summonedBy.MasterPlayer == _clientState.LocalPlayerId
                ? _entityActorState.GetLocalPlayerRefId()
                : PuppetRefIdOf(summonedBy.MasterPlayer);
        }

        var masterRefId = summonedBy.MasterRefId;
        var localRefId = 0u;
        // Returns 0 when no actor with a nonzero local ref has this server ref id. If there are
        // several, the last one visited wins.
        _actors.ForEachEntity((ref LocalRefIdComponent local, ref RefIdComponent server, Entity _) =>
        {
            if (server.RefId == masterRefId && local.RefId != 0)
                localRefId = local.RefId;
        });
        return localRefId;
    }

    private uint PuppetRefIdOf(PlayerId player)
    {
        var refId = 0u;
        _puppets.ForEachEntity((ref MetadataComponent meta, ref MainCharacterComponent _, ref LocalRefIdComponent local, Entity _) =>
        {
            if (meta.Owner == player && local.RefId != 0)
                refId = local.RefId;
        });
        return refId;
    }

    private uint ServerRefIdOf(uint localRefId)
    {
        // Falls back to the local ref id itself when no actor maps it to a nonzero server ref id.
        var serverRefId = localRefId;
        _actors.ForEachEntity((ref LocalRefIdComponent local, ref RefIdComponent server, Entity _) =>
        {
            if (local.RefId == localRefId && server.RefId != 0)
                serverRefId = server.RefId;
        });
        return serverRefId;
    }
}
