using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Friflo.Engine.ECS;
using Friflo.Engine.ECS.Systems;
using OblivionMpCSharpMod.ECS.Components;
using OblivionMpCSharpMod.Logging;
using OblivionMpCSharpMod.State;
using BraviLor.Api.Attributes;
using BraviLor.Api.ECS.Components;
using BraviLor.Api.ECS.Worlds;
using BraviLor.Api.Idents;
using BraviLor.Api.Multiplayer.Client;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Api.Multiplayer.ECS.Values;
using BraviLor.Relay.Common.Oblivion;
using BraviLor.Relay.Common.Oblivion.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Values;
using BraviLor.Relay.Common.Oblivion.Rpc;
using BraviLor.SDK.Client.Relay.State;

namespace OblivionMpCSharpMod.ECS.Systems;

/// <summary>
/// Announces this client's summons and brings the matching copies other clients
/// render back onto the actors this client has persisted.
/// <para>
/// A summon that follows a player can later move to that player's cell through a travel point: it
/// then changes cell while staying the same entity, with the same request id and the same master.
/// Each summon is therefore known by its net id together with the actor it was claimed on, so one
/// that moved cell is claimed again on its new actor.
/// </para>
/// </summary>
internal partial class SummonRequestSystem : QuerySystem<MetadataComponent, SummonedByComponent,
    MappingComponent<nint>, LocalRefIdComponent>, INativeBindable<SummonRequestSystem.NativeBinding>
{
    private readonly ClientState _clientState;
    private readonly ClientOwnershipManager _clientOwnership;
    private readonly OblivionMpEventBus _eventBus;
    private readonly OblivionMpEntityActorState _entityActorState;
    private readonly RpcHandlers _rpc;
    private readonly IRelayClient _relayClient;
    private readonly ArchetypeQuery<LocalRefIdComponent, RefIdComponent> _actors;
    private readonly ArchetypeQuery<MetadataComponent, MainCharacterComponent, ParentCellComponent> _characters;
    private readonly ArchetypeQuery<MetadataComponent, MainCharacterComponent, LocalRefIdComponent> _puppets;

    /// <summary>
    /// Other players' summons this client simulates, by net id, with the local refId of the actor the
    /// game took as the summon; a summon that moved cell shows up on another actor and is claimed again.
    /// </summary>
    private readonly Dictionary<NetworkId, uint> _claimedRefIdByNetId;

    /// <summary>
    /// Summons seen and summons owned in the current update, to let go of the copies that went away.
    /// </summary>
    private readonly HashSet<NetworkId> _ownedThisUpdate;
    private readonly HashSet<NetworkId> _seenThisUpdate;

    /// <summary>
    /// Summons whose start hostility and target already take the player's anger,
    /// until the copy goes away from this area.
    /// </summary>
    private readonly HashSet<NetworkId> _aggressionApplied;
    private readonly List<NetworkId> _lost;

    /// <summary>
    /// This player's own summons in the current and the previous update, and those whose entity
    /// went away while their actor is kept, by local refId.
    /// </summary>
    private readonly Dictionary<uint, OwnSummon> _ownSummonsSeen;
    private readonly Dictionary<uint, OwnSummon> _ownSummonsLastUpdate;
    private readonly Dictionary<uint, OwnSummonInTransit> _ownSummonsInTransit;
    private readonly List<uint> _ownSummonsDone;

    /// <summary>
    /// Requests this client's game ended. An own summon of one is no longer followed; if its entity
    /// is seen in a later update, the end is sent again, once per appearance of the entity
    /// (<see cref="_endRepeated"/>). The ends of the current update went out already.
    /// </summary>
    private readonly HashSet<uint> _endedRequests;
    private readonly HashSet<uint> _endedThisUpdate = [];
    private readonly HashSet<NetworkId> _endRepeated;

    /// <summary>
    /// The area where the summons under <see cref="_ownSummonsLastUpdate"/> were
    /// followed, to give up on a summon that does not come back in that area.
    /// </summary>
    private AreaId? _ownSummonsArea;

    /// <summary>Stays default until BindNative is called, and OnUpdate does nothing while it is.</summary>
    private NativeBinding _binding;

    public SummonRequestSystem(ClientState clientState, ClientOwnershipManager clientOwnership,
        OblivionMpEventBus eventBus, OblivionMpEntityActorState entityActorState, Store world,
        RpcHandlers rpc, IRelayClient relayClient)
    {
        _clientState = clientState;
        _clientOwnership = clientOwnership;
        _eventBus = eventBus;
        _entityActorState = entityActorState;
        _rpc = rpc;
        _relayClient = relayClient;
        _actors = world.Query<LocalRefIdComponent, RefIdComponent>();
        _characters = world.Query<MetadataComponent, MainCharacterComponent, ParentCellComponent>();
        _puppets = world.Query<MetadataComponent, MainCharacterComponent,
            LocalRefIdComponent>();
        _claimedRefIdByNetId = new Dictionary<NetworkId, uint>();
        _ownedThisUpdate = new HashSet<NetworkId>();
        _seenThisUpdate = new HashSet<NetworkId>();
        _aggressionApplied = new HashSet<NetworkId>();
        _lost = new List<NetworkId>();
        _ownSummonsSeen = new Dictionary<uint, OwnSummon>();
        _ownSummonsLastUpdate = new Dictionary<uint, OwnSummon>();
        _ownSummonsInTransit = new Dictionary<uint, OwnSummonInTransit>();
        _ownSummonsDone = new List<uint>();
        _endedRequests = new HashSet<uint>();
        _endRepeated = new HashSet<NetworkId>();
    }

    protected override void OnUpdate()
    {
        // Does nothing until BindNative has stored a complete binding, so an update before binding
        // is a silent no-op.
        if (!_binding.IsValid)
        {
            return;
        }

        // Requests and ended summons are relayed before the gameplay-level check, so they also go
        // out while no gameplay level is loaded.
        SendRequests();
        SendEnded();

        if (!_eventBus.IsGameplayLevel)
        {
            return;
        }

        // These three sets hold only the current update. The passes after the query compare them
        // with state kept across updates.
        _ownedThisUpdate.Clear();
        _seenThisUpdate.Clear();
        _ownSummonsSeen.Clear();
        Query.ForEachEntity((ref MetadataComponent meta, ref SummonedByComponent summonedBy,
            ref MappingComponent<nint> mapping, ref LocalRefIdComponent local, Entity entity) =>
        {
            // Recorded before the ownership check, so a copy owned by another client still counts
            // as present for ForgetGoneCopies.
            _seenThisUpdate.Add(meta.NetId);

            uint localRefId = local.RefId;
            if (!_clientOwnership.OwnsEntity(meta))
            {
                return;
            }

            _ownedThisUpdate.Add(meta.NetId);

            // A player summon that this client owns but whose master is a different player is
            // brought onto that player. Anything else this client owns is tracked as its own
            // summon once its actor has a ref.
            if (summonedBy.MasterPlayer != PlayerId.Invalid && meta.Owner != summonedBy.MasterPlayer)
            {
                BringPlayerSummon(entity, localRefId, meta.NetId, summonedBy);
            }
            else if (_endedRequests.Contains(summonedBy.RequestId))
            {
                // The summon ended here but its entity is still around later: the end may not have
                // reached the server, so it goes once more.
                if (_endRepeated.Add(meta.NetId) && !_endedThisUpdate.Contains(summonedBy.RequestId))
                {
                    SendSummonEnded(summonedBy.RequestId);
                }
                return;
            }
            else if (localRefId != 0)
            {
                TrackOwnSummon(entity, localRefId, summonedBy.RequestId);
            }

            uint serverRefId = entity.GetComponent<RefIdComponent>().RefId;
            ApplyPlayerSummonAggression(serverRefId, localRefId, meta, summonedBy);
        });

        // These must run after the query, since each one reads the sets the query just filled.
        ForgetLost();
        ForgetGoneCopies();
        SettleOwnSummons();
    }

    public void BindNative(NativeBinding binding)
    {
        // Validated before storing, so an incomplete binding throws and leaves the current one in
        // place.
        binding.EnsureValid();
        _binding = binding;
    }

    /// <summary>
    /// Takes the summons the game started since the last update and asks the server to hold them,
    /// in the local player's cell. The local player's summon goes by the player, an npc's by the
    /// refId the server knows the npc by.
    /// </summary>
    private unsafe void SendRequests()
    {
        SummonRequestEvent request;
        while (_binding.TakeRequest(_binding.Target, &request) != 0)
        {
            // Without an area or a cell there is nowhere to put the summon; it stays local only.
            if (_clientState.CurrentAreaId is not { } area || !TryGetLocalPlayerCell(out CellId localCell))
            {
                Logging.Logging.LogWarning($"Summon request {request.Request.RequestId} of refId={request.MasterRefId:X8} " +
                    $"came with no area or cell for the local player, not sent");
                continue;
            }

            bool byLocalPlayer = _clientState.LocalPlayerId is not null
                && request.MasterRefId == _entityActorState.GetLocalPlayerRefId();
            PlayerId masterPlayer = byLocalPlayer ? _clientState.LocalPlayerId!.Value : PlayerId.Invalid;
            uint masterRefId = byLocalPlayer ? 0 : ServerRefIdOf(request.MasterRefId);
            FullCellId cell = new FullCellId(area, localCell);
            SummonRequestData data = request.Request;
            Logging.Logging.LogInformation($"Summon request {data.RequestId}: refId={request.SummonRefId:X8} " +
                $"by {(byLocalPlayer ? masterPlayer.ToString() : $"refId={masterRefId:X8}")} in {cell}");
            _relayClient.Scheduler.Schedule(_ => _rpc.SendSummonRequested(cell, masterPlayer, masterRefId, data));
        }
    }

    /// <summary>
    /// Takes the summons whose end the game saw since the last update, lets go of the actors kept
    /// for them, and tells the server.
    /// </summary>
    private unsafe void SendEnded()
    {
        _endedThisUpdate.Clear();
        uint requestId;
        while (_binding.TakeEnded(_binding.Target, &requestId) != 0)
        {
            _endedRequests.Add(requestId);
            _endedThisUpdate.Add(requestId);
            ForgetOwnSummon(requestId);
            SendSummonEnded(requestId);
        }
    }

    /// <summary>
    /// Other players' summons claimed here that this client no longer simulates, or whose entity
    /// went away: the game lets go of them, and a later owner claims them on its own actor.
    /// </summary>
    private unsafe void ForgetLost()
    {
        _lost.Clear();
        foreach (NetworkId netId in _claimedRefIdByNetId.Keys)
        {
            if (!_ownedThisUpdate.Contains(netId))
            {
                _lost.Add(netId);
            }
        }
        foreach (NetworkId netId in _lost)
        {
            _claimedRefIdByNetId.Remove(netId, out uint localRefId);
            if (_binding.Forget(_binding.Target, ServerRefIdOf(localRefId), localRefId) != 0)
            {
                Logging.Logging.LogInformation($"Summon {netId} refId={localRefId:X8} is no longer simulated here, let go of it");
            }
        }
    }

    /// <summary>
    /// Another player's summon that this client simulates is claimed from the game once per actor:
    /// the game takes the actor as that player's summon, by its master here. The claim waits until
    /// the master stands here.
    /// </summary>
    private unsafe void BringPlayerSummon(Entity entity, uint localRefId, NetworkId netId, in SummonedByComponent summonedBy)
    {
        if (localRefId == 0
            || (_claimedRefIdByNetId.TryGetValue(netId, out uint claimed) && claimed == localRefId)
            || LocalRefIdOfMaster(summonedBy) == 0)
        {
            return;
        }

        uint serverRefId = entity.GetComponent<RefIdComponent>().RefId;
        nint actor;
        if (_binding.Claim(_binding.Target, serverRefId, localRefId, &actor) == 0)
        {
            return;
        }

        _claimedRefIdByNetId[netId] = localRefId;
        // The game may show the summon on another actor by its master; the entity follows it.
        if (actor != 0 && actor != entity.GetComponent<MappingComponent<nint>>().GameObject)
        {
            entity.Set(new MappingComponent<nint>(actor));
        }
        Logging.Logging.LogInformation($"Summon {netId} refId={localRefId:X8} of {summonedBy.MasterPlayer} " +
            $"(request {summonedBy.RequestId}) brought to its master here");
    }

    /// <summary>
    /// A player's summon takes its player's side once per copy: the game sets its start hostility
    /// and target after its master here. An npc's summon already fights on the npc's side.
    /// </summary>
    private unsafe void ApplyPlayerSummonAggression(uint serverRefId, uint localRefId, in MetadataComponent meta,
        in SummonedByComponent summonedBy)
    {
        if (summonedBy.MasterPlayer == PlayerId.Invalid || localRefId == 0 || _aggressionApplied.Contains(meta.NetId))
        {
            return;
        }

        // Without its master here there is no side to take yet; tried again next update.
        uint masterRefId = LocalRefIdOfMaster(summonedBy);
        if (masterRefId == 0)
        {
            return;
        }

        AggressionLocationMode mode = summonedBy.MasterPlayer == _clientState.LocalPlayerId
            ? AggressionLocationMode.LocalPlayer
            : AggressionLocationMode.Puppet;
        // The summon's entity does not carry the effect that made it, so 0 leaves the effect to the game.
        _binding.ApplyPlayerSummonAggression(_binding.Target, serverRefId, localRefId, 0, masterRefId, mode);
        _aggressionApplied.Add(meta.NetId);
    }

    private void SendSummonEnded(uint requestId)
    {
        _relayClient.Scheduler.Schedule(static (_, rpc, requestId) =>
        {
            rpc.SendSummonEnded(requestId);
        }, _rpc, requestId);
    }

    /// <summary>
    /// Records the summon as seen this update. The actor is marked to be kept on delete only in the
    /// first update it shows up. That is also when a summon in transit is taken back out of that
    /// state.
    /// </summary>
    private void TrackOwnSummon(Entity entity, uint localRefId, uint requestId)
    {
        uint serverRefId = entity.GetComponent<RefIdComponent>().RefId;
        _ownSummonsSeen[localRefId] = new OwnSummon { ServerRefId = serverRefId, RequestId = requestId };

        if (_ownSummonsLastUpdate.ContainsKey(localRefId))
        {
            return;
        }

        _entityActorState.KeepActorOnDelete(entity, serverRefId);

        if (_ownSummonsInTransit.Remove(localRefId))
        {
            Logging.Logging.LogInformation($"Own summon refId={localRefId:X8} " +
                $"(request {requestId}) has its entity back");
        }
    }

    /// <summary>
    /// Compares this update's own summons with the previous update's. While connected, a summon
    /// whose entity vanished moves into transit and keeps its actor. While disconnected, it and
    /// every summon already in transit are dismissed instead.
    /// </summary>
    private void SettleOwnSummons()
    {
        bool connected = _clientState.IsConnected;

        // Disconnected: the server is gone, so keeping the actor only leaves a
        // copy nothing on this client's side knows how to manage.
        if (!connected)
        {
            foreach (KeyValuePair<uint, OwnSummonInTransit> pair in _ownSummonsInTransit)
            {
                DismissOwnSummon(pair.Key, pair.Value.ServerRefId, pair.Value.RequestId);
            }
            _ownSummonsInTransit.Clear();
        }

        foreach (KeyValuePair<uint, OwnSummon> pair in _ownSummonsLastUpdate)
        {
            uint localRefId = pair.Key;
            OwnSummon summon = pair.Value;

            // Skipped if it is still present, or already in transit from an earlier update.
            if (_ownSummonsSeen.ContainsKey(localRefId)
                || _ownSummonsInTransit.ContainsKey(localRefId))
            {
                continue;
            }

            if (!connected)
            {
                DismissOwnSummon(localRefId, summon.ServerRefId, summon.RequestId);
                continue;
            }

            // LostInArea is the area from the last update that had own summons, not the current
            // area.
            _ownSummonsInTransit[localRefId] = new OwnSummonInTransit
            {
                ServerRefId = summon.ServerRefId,
                RequestId = summon.RequestId,
                LostInArea = _ownSummonsArea
            };
            Logging.Logging.LogInformation($"Own summon refId={localRefId:X8} " +
                $"(request {summon.RequestId}) lost its entity, keeping its actor until " +
                $"the entity or the summon's end comes");
        }

        // The snapshot is replaced only after the comparison above, which needed the previous one.
        _ownSummonsLastUpdate.Clear();
        foreach (KeyValuePair<uint, OwnSummon> pair in _ownSummonsSeen)
        {
            _ownSummonsLastUpdate[pair.Key] = pair.Value;
        }

        // The area the entities were still in, so a summon removed in the same
        // update as its area change is still known to have gone with it.
        if (_ownSummonsSeen.Count > 0)
        {
            _ownSummonsArea = _clientState.CurrentAreaId;
        }

        // Without a current area or a cell for the local character there is nowhere to report the
        // summon, so the check is retried next update.
        if (_ownSummonsInTransit.Count == 0 || _clientState.CurrentAreaId == null)
        {
            return;
        }
        if (!TryGetLocalPlayerCell(out CellId localCell))
        {
            return;
        }

        AreaId area = _clientState.CurrentAreaId.Value;
        foreach (uint localRefId in _ownSummonsInTransit.Keys)
        {
            // The key comes from Keys, so the ref is never null. Writing Reported through it
            // changes the stored entry.
            ref OwnSummonInTransit summon = ref CollectionsMarshal.GetValueRefOrNullRef(
                _ownSummonsInTransit, localRefId);
            // A summon is reported once, and only after the area differs from the one it was lost
            // in. One lost without an area change waits for its entity or its end.
            if (summon.Reported || summon.LostInArea == area)
            {
                continue;
            }

            FullCellId cell = new FullCellId(area, localCell);
            _entityActorState.BringRef(localRefId, Vector3.Zero, false);
            Logging.Logging.LogInformation($"Own summon refId={localRefId:X8} " +
                $"(request {summon.RequestId}) came along to {cell}, sending it to the server");
            _relayClient.Scheduler.Schedule(static (_, rpc, cell, refId) =>
            {
                rpc.SendDiscoveredUnmappedActor(cell, refId);
            }, _rpc, cell, summon.ServerRefId);
            summon.Reported = true;
        }
    }

    /// <summary>
    /// Releases the kept actor before disabling its reference.
    /// </summary>
    private void DismissOwnSummon(uint localRefId, uint serverRefId, uint requestId)
    {
        _entityActorState.ForgetKeptActor(serverRefId);
        _entityActorState.DisableRef(localRefId);
        Logging.Logging.LogInformation($"Own summon refId={localRefId:X8} (request {requestId}) " +
            $"dismissed, the connection to the server was lost");
    }

    /// <summary>
    /// Releases every kept actor for the ended request, whether in transit or still tracked, so the
    /// next SettleOwnSummons does not move it into transit. Keys are gathered first and removed
    /// after each loop.
    /// </summary>
    private void ForgetOwnSummon(uint requestId)
    {
        _ownSummonsDone.Clear();
        foreach (KeyValuePair<uint, OwnSummonInTransit> pair in _ownSummonsInTransit)
        {
            uint localRefId = pair.Key;
            OwnSummonInTransit summon = pair.Value;
            if (summon.RequestId != requestId)
            {
                continue;
            }
            _entityActorState.ForgetKeptActor(summon.ServerRefId);
            _ownSummonsDone.Add(localRefId);
        }
        foreach (uint localRefId in _ownSummonsDone)
        {
            _ownSummonsInTransit.Remove(localRefId);
        }

        _ownSummonsDone.Clear();
        foreach (KeyValuePair<uint, OwnSummon> pair in _ownSummonsLastUpdate)
        {
            uint localRefId = pair.Key;
            OwnSummon summon = pair.Value;
            if (summon.RequestId != requestId)
            {
                continue;
            }
            _entityActorState.ForgetKeptActor(summon.ServerRefId);
            _ownSummonsDone.Add(localRefId);
        }
        foreach (uint localRefId in _ownSummonsDone)
        {
            _ownSummonsLastUpdate.Remove(localRefId);
        }
    }

    /// <summary>
    /// Where this client's own character currently is. False while the character
    /// has no parent cell.
    /// </summary>
    private bool TryGetLocalPlayerCell(out CellId cell)
    {
        bool found = false;
        CellId localCell = default;
        _characters.ForEachEntity((ref MetadataComponent meta, ref MainCharacterComponent character,
            ref ParentCellComponent parentCell, Entity entity) =>
        {
            if (!_clientOwnership.OwnsEntity(meta))
            {
                return;
            }

            if (parentCell.Kind == ParentCellKind.None)
            {
                return;
            }

            // Every interior maps to the one Interior id; only exteriors carry grid X and Y. An
            // unknown kind throws out of the query. If several owned characters have a cell, the
            // last one wins.
            localCell = parentCell.Kind switch
            {
                ParentCellKind.Interior => OblivionCellIds.Interior,
                ParentCellKind.Exterior => OblivionCellIds.Exterior(parentCell.X, parentCell.Y),
                var other => throw new ArgumentOutOfRangeException(nameof(parentCell.Kind),
                    other, "Unhandled parent cell kind.")
            };
            found = true;
        });

        cell = localCell;
        return found;
    }

    /// <summary>
    /// Drops copies that were not seen this update, so a copy that reappears is treated as new by
    /// both sets.
    /// </summary>
    private void ForgetGoneCopies()
    {
        _lost.Clear();
        foreach (NetworkId netId in _aggressionApplied)
        {
            if (!_seenThisUpdate.Contains(netId))
            {
                _lost.Add(netId);
            }
        }
        foreach (NetworkId netId in _lost)
        {
            _aggressionApplied.Remove(netId);
        }

        _endRepeated.RemoveWhere(netId => !_seenThisUpdate.Contains(netId));
    }

    /// <summary>
    /// Returns 0 when the master has no spawned local actor. A player master resolves to this
    /// client's own character or to that player's puppet.
    /// </summary>
    private uint LocalRefIdOfMaster(in SummonedByComponent summonedBy)
    {
        if (summonedBy.MasterPlayer != PlayerId.Invalid)
        {
            if (summonedBy.MasterPlayer == _clientState.LocalPlayerId)
                return _entityActorState.GetLocalPlayerRefId();
            return PuppetRefIdOf(summonedBy.MasterPlayer);
        }

        // Matched against the ref id every actor has once it has a server id,
        // which is what the request carries.
        uint masterRefId = summonedBy.MasterRefId;
        // 0 means not found. Actors with local ref id 0 are skipped, and the last match wins.
        uint localRefId = 0;
        _actors.ForEachEntity((ref LocalRefIdComponent local, ref RefIdComponent server, Entity entity) =>
        {
            if (server.RefId == masterRefId && local.RefId != 0)
            {
                localRefId = local.RefId;
            }
        });
        return localRefId;
    }

    private uint PuppetRefIdOf(PlayerId player)
    {
        uint refId = 0;
        _puppets.ForEachEntity((ref MetadataComponent meta, ref MainCharacterComponent character,
            ref LocalRefIdComponent local, Entity entity) =>
        {
            if (meta.Owner == player && local.RefId != 0)
            {
                refId = local.RefId;
            }
        });
        return refId;
    }

    private uint ServerRefIdOf(uint localRefId)
    {
        // Falls back to the local ref id itself when no actor with a server id matches.
        uint serverRefId = localRefId;
        _actors.ForEachEntity((ref LocalRefIdComponent local, ref RefIdComponent server, Entity entity) =>
        {
            if (local.RefId == localRefId && server.RefId != 0)
            {
                serverRefId = server.RefId;
            }
        });
        return serverRefId;
    }

    /// <summary>An own summon as last seen: the refId the server knows it by and its request.</summary>
    private struct OwnSummon
    {
        public uint ServerRefId;
        public uint RequestId;
    }

    /// <summary>
    /// An own summon whose entity went away while its actor is kept, with the area it was lost in and
    /// whether it was already reported to the server from another area.
    /// </summary>
    private struct OwnSummonInTransit
    {
        public uint ServerRefId;
        public uint RequestId;
        public AreaId? LostInArea;
        public bool Reported;
    }

    [DeriveNativeBinding]
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct NativeBinding
    {
        public void* Target;

        /// <summary>
        /// Takes the oldest summon request in the game's outbox. Returns whether there was one, as
        /// a four-byte BOOL, like TakeEnded; Claim and Forget return a one-byte bool. The native
        /// side must match each one.
        /// </summary>
        public delegate* unmanaged[Cdecl]<void*, SummonRequestEvent*, int> TakeRequest;

        /// <summary>Takes the oldest summon end in the game's outbox. Returns whether there was one.</summary>
        public delegate* unmanaged[Cdecl]<void*, uint*, int> TakeEnded;

        /// <summary>
        /// (target, server refId, local refId, actor out): takes the actor as another player's summon
        /// by its master; false while the game cannot.
        /// </summary>
        public delegate* unmanaged[Cdecl]<void*, uint, uint, nint*, byte> Claim;

        /// <summary>(target, server refId, local refId): lets go of a claimed summon and its record.</summary>
        public delegate* unmanaged[Cdecl]<void*, uint, uint, byte> Forget;

        /// <summary>(target, server refId, local refId, effect id, master refId, where the master is).</summary>
        public delegate* unmanaged[Cdecl]<void*, uint, uint, uint, uint, AggressionLocationMode, void> ApplyPlayerSummonAggression;

        /// <summary>
        /// Checked silently every update. EnsureValid is the throwing form used at bind time.
        /// </summary>
        public bool IsValid =>
            Target != null
            && TakeRequest != null
            && TakeEnded != null
            && Claim != null
            && Forget != null
            && ApplyPlayerSummonAggression != null;

        public void EnsureValid()
        {
            EnsureValid(nameof(NativeBinding));
        }

        public void EnsureValid(string path)
        {
            if (Target == null) throw new InvalidOperationException(path + ".Target is null");
            if (TakeRequest == null) throw new InvalidOperationException(path + ".TakeRequest is null");
            if (TakeEnded == null) throw new InvalidOperationException(path + ".TakeEnded is null");
            if (Claim == null) throw new InvalidOperationException(path + ".Claim is null");
            if (Forget == null) throw new InvalidOperationException(path + ".Forget is null");
            if (ApplyPlayerSummonAggression == null) throw new InvalidOperationException(path + ".ApplyPlayerSummonAggression is null");
        }
    }
}
