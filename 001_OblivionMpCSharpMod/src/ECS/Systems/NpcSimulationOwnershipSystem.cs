using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Friflo.Engine.ECS;
using Friflo.Engine.ECS.Query;
using Friflo.Engine.ECS.Systems;
using Microsoft.Extensions.Logging;
using OblivionMpCSharpMod.ECS.Components;
using OblivionMpCSharpMod.ECS.Registry;
using OblivionMpCSharpMod.ECS.Values;
using BraviLor.Api.Attributes;
using BraviLor.Api.ECS.Components;
using BraviLor.Api.ECS.Worlds;
using BraviLor.Api.Idents;
using BraviLor.Api.Multiplayer.Client;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Api.Multiplayer.ECS.Values;
using BraviLor.Relay.Common.Oblivion.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Values;
using BraviLor.SDK.Client.Relay.State;
using BraviLor.Relay.Common.Oblivion;
using OblivionMpCSharpMod.State;

namespace OblivionMpCSharpMod.ECS.Systems;

/// <summary>
/// Tracks the characters spawned here and the npcs that took a load door: copies of npcs that
/// followed another player or left on their own are disabled, and door followers that stand in the
/// local player's cell with no entity are announced to the relay. Each npc linked to an actor is
/// simulated by the game of the client that owns it and driven by the network in the others.
/// </summary>
internal partial class NpcSimulationOwnershipSystem : QuerySystem<MetadataComponent, MappingComponent<IntPtr>, LocalRefIdComponent, LocalSyncedComponent>,
    INativeBindable<NpcSimulationOwnershipSystem.NativeBinding> {
    /// <summary>
    /// Stays default until BindNative is called, and OnUpdate does nothing while it is.
    /// </summary>
    private NativeBinding _binding;
    /// <summary>
    /// Every character currently spawned here, keyed both ways.
    /// </summary>
    private readonly Dictionary<uint, NetworkId> _characterByRefId;
    /// <summary>
    /// Keyed by local refId, valued by the npc refId sent to the relay; entries are removed once
    /// sent or once found already mapped.
    /// </summary>
    private readonly Dictionary<uint, uint> _doorFollowers;
    private readonly Dictionary<NetworkId, uint> _refIdByCharacter;
    /// <summary>
    /// Local refIds that already have a server refId; rebuilt every gameplay tick, and a door
    /// follower listed here is dropped without being sent.
    /// </summary>
    private readonly Dictionary<uint, uint> _serverRefIdByLocalRefId;
    private readonly List<uint> _followersSent;
    /// <summary>
    /// Npcs that followed another player through a load door; the copy is disabled once the entity
    /// is no longer seen in a tick.
    /// </summary>
    private readonly HashSet<uint> _followersOfOthers;
    /// <summary>
    /// Copies already disabled for leaving on their own, so DisableRef runs once per leave and not
    /// every tick.
    /// </summary>
    private readonly HashSet<uint> _copiesDisabledForLeave;
    /// <summary>
    /// Local refIds whose entity was seen in the current tick; the two cleanup passes compare their
    /// sets against it.
    /// </summary>
    private readonly HashSet<uint> _placedNpcsSeen;
    /// <summary>
    /// Scratch lists reused each tick so the sets are not modified while being enumerated.
    /// </summary>
    private readonly List<uint> _followersVanished;
    private readonly List<uint> _leaveCopiesGone;
    private readonly ClientOwnershipManager _clientOwnership;
    private readonly OblivionMpEventBus _eventBus;
    private readonly RpcHandlers _rpc;
    private readonly IRelayClient _relayClient;
    private readonly ClientState _clientState;
    private readonly TesUeRegistry _tesUeRegistry;
    private readonly OblivionMpEntityActorState _entityActorState;

    /// <summary>
    /// Every character currently spawned, owned or not.
    /// </summary>
    private readonly Query<MetadataComponent, MainCharacterComponent, LocalRefIdComponent> _characters;
    /// <summary>
    /// The area the door followers were first looked for in, after the door; null while none wait.
    /// Leaving it means they can no longer stand where the player is.
    /// </summary>
    private AreaId? _doorFollowersArea;
    private CellId _localPlayerCell;
    private bool _localPlayerCellKnown;
    private int _localTransitionsThisTick;

    public NpcSimulationOwnershipSystem(ClientOwnershipManager clientOwnership, OblivionMpEventBus eventBus, Store world, RpcHandlers rpc, IRelayClient relayClient, ClientState clientState, TesUeRegistry tesUeRegistry, OblivionMpEntityActorState entityActorState) {
        _clientOwnership = clientOwnership;
        _eventBus = eventBus;
        _rpc = rpc;
        _relayClient = relayClient;
        _clientState = clientState;
        _tesUeRegistry = tesUeRegistry;
        _entityActorState = entityActorState;
        _characters      = world.Query<MetadataComponent, MainCharacterComponent, LocalRefIdComponent>();
        _characterByRefId = new Dictionary<uint, NetworkId>();
        _refIdByCharacter = new Dictionary<NetworkId, uint>();
        _serverRefIdByLocalRefId = new Dictionary<uint, uint>();
        _doorFollowers = new Dictionary<uint, uint>();
        _followersSent = new List<uint>();
        _followersOfOthers = new HashSet<uint>();
        _copiesDisabledForLeave = new HashSet<uint>();
        _placedNpcsSeen = new HashSet<uint>();
        _followersVanished = new List<uint>();
        _leaveCopiesGone = new List<uint>();
    }
    public void BindNative(NativeBinding binding) {
        binding.EnsureValid();
        _binding = binding;
    }

    /// <summary>
    /// The area id is read as a null-terminated 8-bit string; an interior cell carries no
    /// coordinates, so every interior maps to the same CellId.
    /// </summary>
    private static unsafe FullCellId CellOf(DoorDestination destination) {
        return new FullCellId(
            new AreaId(new string((sbyte*)destination.AreaId)),
            destination.IsExterior != 0
                ? OblivionCellIds.Exterior(destination.CellX, destination.CellY)
                : OblivionCellIds.Interior);
    }

    /// <summary>
    /// Every character currently spawned here.
    /// </summary>
    private void CollectCharacters() {
        // Rebuilt from scratch each tick, so characters despawned since the last tick drop out of
        // both maps.
        _characterByRefId.Clear();
        _refIdByCharacter.Clear();
        // Stays false unless an owned character has an exterior or interior parent cell; a parent
        // of None leaves the cell unknown.
        _localPlayerCellKnown = false;
        _characters.ForEachEntity((ref metaComp, ref characterComp, ref refIdComp, entity) => {
            // A character with no actor yet has refId 0 and is left out of both maps.
            if (refIdComp.RefId == 0u) return;
            _characterByRefId[refIdComp.RefId] = metaComp.NetId;
            _refIdByCharacter[metaComp.NetId] = refIdComp.RefId;
            // Only the locally owned character sets the local player's cell; with several, the
            // last one visited wins.
            if (!_clientOwnership.OwnsEntity(metaComp) ||
                !entity.TryGetComponent(out ParentCellComponent parent))
                return;
            switch (parent.Kind) {
                case ParentCellKind.Exterior:
                    _localPlayerCell = OblivionCellIds.Exterior(parent.X, parent.Y);
                    _localPlayerCellKnown = true;
                    break;
                case ParentCellKind.Interior:
                    _localPlayerCell = OblivionCellIds.Interior;
                    _localPlayerCellKnown = true;
                    break;
                case ParentCellKind.None:
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(parent.Kind), parent.Kind, "Unhandled parent cell kind.");
            }
        });
    }

    /// <summary>
    /// Marks an npc that took a load door after another player, or disables our copy of one that
    /// another client owns and that left through a load door on its own.
    /// </summary>
    private void TrackFollowerOfAnotherPlayer(Entity entity) {
        // Runs once per entity per tick; refId 0 and server-assigned refIds are skipped and never
        // counted as seen.
        if (!entity.TryGetComponent(out RefIdComponent refId)) return;
        var refIdValue = refId.RefId;
        if (refIdValue == 0u || OblivionRefIds.IsServerAssigned(refIdValue)) return;
        _placedNpcsSeen.Add(refIdValue);
        if (_clientState.LocalPlayerId is { } localPlayerId
            && entity.TryGetComponent(out DoorFollowComponent follow)) {
            // Only the first tick that marks a follower of another player logs; the copy itself is
            // disabled later, once the entity goes unseen.
            if (follow.Result == DoorFollowResult.LeaveTargetGone
                && follow.FollowedPlayer != localPlayerId) {
                if (_followersOfOthers.Add(refIdValue))
                    Logging.Logging.LogInformation(
                        $"Npc refId={refIdValue:X8} took a load door after {follow.FollowedPlayer}, our copy goes once its entity leaves our scope");
                return;
            }
            // Applies only to copies owned by another client; a local owner's npc falls through
            // and has its markers cleared.
            if (follow.Result == DoorFollowResult.LeftOnOwn
                && entity.GetComponent<MetadataComponent>().Owner != localPlayerId) {
                if (_copiesDisabledForLeave.Add(refIdValue)) {
                    Logging.Logging.LogInformation(
                        $"Npc refId={refIdValue:X8} left through a load door on its own, disabling our copy until its entity reaches a cell we have");
                    _entityActorState.DisableRef(refIdValue);
                }
                return;
            }
        }
        // Any other door result, or no local player id, clears both markers so the npc is treated
        // normally again.
        _copiesDisabledForLeave.Remove(refIdValue);
        if (_followersOfOthers.Remove(refIdValue))
            Logging.Logging.LogInformation(
                $"Npc refId={refIdValue:X8} is no longer marked as following another player through a load door");
    }

    /// <summary>
    /// Clears a follower-of-another-player record when its entity was not seen this tick, and disables
    /// that copy.
    /// </summary>
    private void DisableVanishedFollowersOfOthers() {
        // Must run after every entity was checked this tick, since it treats an entity not in
        // _placedNpcsSeen as having left scope.
        if (_followersOfOthers.Count == 0) return;
        _followersVanished.Clear();
        foreach (var refIdValue in _followersOfOthers) {
            if (!_placedNpcsSeen.Contains(refIdValue)) _followersVanished.Add(refIdValue);
        }
        foreach (var refIdValue in _followersVanished) {
            _followersOfOthers.Remove(refIdValue);
            Logging.Logging.LogInformation(
                $"Npc refId={refIdValue:X8} took the load door after another player and left our scope, disabling our copy of it");
            _entityActorState.DisableRef(refIdValue);
        }
    }

    /// <summary>
    /// Clears the disabled-for-leave marker for a copy whose entity was not seen this tick.
    /// </summary>
    private void ForgetLeaveCopiesGone() {
        // Dropping the marker lets DisableRef run again if the same refId later leaves on its own
        // once more.
        if (_copiesDisabledForLeave.Count == 0) return;
        _leaveCopiesGone.Clear();
        foreach (var refIdValue in _copiesDisabledForLeave) {
            if (!_placedNpcsSeen.Contains(refIdValue)) _leaveCopiesGone.Add(refIdValue);
        }
        foreach (var refIdValue in _leaveCopiesGone) {
            _copiesDisabledForLeave.Remove(refIdValue);
        }
    }

    /// <summary>
    /// Announces door followers that stand in the cell this client is in now with no entity.
    /// </summary>
    private void SendArrivedDoorFollowers() {
        // Waits without dropping entries until the local cell and area are both known.
        if (_doorFollowers.Count == 0 || !_localPlayerCellKnown || _clientState.CurrentAreaId is not
                { } areaId)
            return;
        _doorFollowersArea = areaId;
        _followersSent.Clear();
        foreach ((var localRefId, var npcRefId) in _doorFollowers) {
            // An npc that already has a server refId is settled and is removed without an
            // announcement.
            if (_serverRefIdByLocalRefId.ContainsKey(localRefId)) {
                _followersSent.Add(localRefId);
                continue;
            }
            // A copy that is already here but carries no entity is announced itself.
            if (_tesUeRegistry.FindOwner(localRefId) == IntPtr.Zero) continue;
            Logging.Logging.LogInformation(
                $"Npc refId={npcRefId:X8} took the load door after us and stands here with no entity, sending it as {new FullCellId(areaId, _localPlayerCell)}");
            // The send is scheduled on the relay client instead of issued inside the loop; the
            // entry is removed whether or not it has been delivered.
            _relayClient.Scheduler.Schedule(static (_, rpc, cell, refId) =>
                rpc.SendDiscoveredUnmappedActor(cell, refId), _rpc, new FullCellId(areaId, _localPlayerCell), npcRefId);
            _followersSent.Add(localRefId);
        }
        // Removal happens after the loop because a dictionary cannot be modified while it is
        // enumerated.
        foreach (var sent in _followersSent) _doorFollowers.Remove(sent);
    }

    /// <summary>
    /// Forgets the door followers once the player left the area they were looked for in: they went
    /// through the door with the player and are not where the player is now.
    /// </summary>
    private void ForgetDoorFollowersOnAreaLeave() {
        if (_doorFollowers.Count == 0) {
            _doorFollowersArea = null;
            return;
        }
        if (_doorFollowersArea is not { } area || _clientState.CurrentAreaId == area) return;
        Logging.Logging.LogInformation(
            $"Left {area} with {_doorFollowers.Count} door follower(s) not announced, forgetting them");
        _doorFollowers.Clear();
        _doorFollowersArea = null;
    }

    /// <summary>
    /// Takes what the game saw at load doors since the last update and tells the server. Npcs are
    /// named by their server refId where they have one, as the server knows them.
    /// </summary>
    private unsafe void SendDoorResults() {
        DoorResult result;
        while (_binding.TakeDoorResult(_binding.Target, &result) != 0) {
            var npcRefId = _serverRefIdByLocalRefId.GetValueOrDefault(result.RefId, result.RefId);
            switch (result.Kind) {
                case DoorResultKind.FollowedLocalPlayer:
                    Logging.Logging.LogInformation($"Npc refId={npcRefId:X8} took the load door after us");
                    _relayClient.Scheduler.Schedule(static (_, rpc, refId) => rpc.SendNpcFollowedThroughDoor(refId), _rpc, npcRefId);
                    // Announced again once it stands in our new cell, if no entity has it by then.
                    _doorFollowers[result.RefId] = npcRefId;
                    break;
                case DoorResultKind.LeftOnOwn:
                    var destination = CellOf(result.Destination);
                    Logging.Logging.LogInformation($"Npc refId={npcRefId:X8} left through a load door to {destination}");
                    _relayClient.Scheduler.Schedule(static (_, rpc, refId, cell) => rpc.SendNpcLeftThroughDoor(refId, cell), _rpc, npcRefId, destination);
                    break;
                case DoorResultKind.StayedBehind:
                    _relayClient.Scheduler.Schedule(static (_, rpc, refId) => rpc.SendNpcStayedBehind(refId), _rpc, npcRefId);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(result.Kind), result.Kind, "Unhandled door result kind.");
            }
        }
    }

    /// <summary>
    /// One entity in scope: its door state is followed, its server refId remembered, and a linked
    /// npc is simulated here when this client owns it and driven by the network otherwise.
    /// </summary>
    private unsafe void CheckSpawnedEntity(ref MetadataComponent meta, ref MappingComponent<IntPtr> mapping,
        ref LocalRefIdComponent localRefId, ref LocalSyncedComponent synced, Entity entity) {
        TrackFollowerOfAnotherPlayer(entity);

        if (localRefId.RefId == 0u) return;
        if (entity.TryGetComponent(out RefIdComponent refId) && refId.RefId != 0u)
            _serverRefIdByLocalRefId[localRefId.RefId] = refId.RefId;

        // Only an npc linked to its actor has AI for a game to run.
        if (!synced.IsSynced || mapping.GameObject == IntPtr.Zero || !entity.HasComponent<AiStateComponent>()) return;

        var simulateHere = _clientOwnership.OwnsEntity(meta);
        // Read before the switch: the copy mirrored its simulator's fight, and the switch starts its
        // AI anew.
        var combatTarget = simulateHere ? _binding.GetCombatTarget(_binding.Target, mapping.GameObject) : 0u;
        if (_binding.SetMode(_binding.Target, mapping.GameObject, simulateHere ? 1 : 0) == 0 || !simulateHere) return;

        _localTransitionsThisTick++;
        Logging.Logging.LogInformation(
            $"Npc refId={localRefId.RefId:X8} is simulated here now ({_localTransitionsThisTick} this tick)");
        // A fight against a player goes on here; one against an npc is left to the AI.
        if (combatTarget != 0u && _characterByRefId.TryGetValue(combatTarget, out var character)) {
            Logging.Logging.LogInformation($"Npc refId={localRefId.RefId:X8} keeps fighting character {character}");
            _binding.StartCombat(_binding.Target, mapping.GameObject, combatTarget);
        }
    }

    protected override void OnUpdate() {
        if (!_binding.IsValid) return;

        // These run before the gameplay-level check, so they also happen outside gameplay levels.
        ForgetDoorFollowersOnAreaLeave();
        SendDoorResults();

        if (!_eventBus.IsGameplayLevel) return;

        // Must precede the entity pass and SendArrivedDoorFollowers, which rely on the character
        // maps and local cell set here.
        CollectCharacters();

        _localTransitionsThisTick = 0;
        _serverRefIdByLocalRefId.Clear();
        // Placed-in-a-scene-ness is re-proven each tick rather than remembered.
        _placedNpcsSeen.Clear();

        // Fills _placedNpcsSeen and _serverRefIdByLocalRefId, which the three following passes
        // read; keep this order.
        Query.ForEachEntity(CheckSpawnedEntity);

        DisableVanishedFollowersOfOthers();
        ForgetLeaveCopiesGone();
        SendArrivedDoorFollowers();
    }

    /// <summary>What an npc did at a load door, as the game reports it.</summary>
    public enum DoorResultKind {
        /// <summary>It went through after the local player.</summary>
        FollowedLocalPlayer = 1,
        /// <summary>It went through on its own, to <see cref="DoorResult.Destination"/>.</summary>
        LeftOnOwn = 2,
        /// <summary>It was at the door with the local player and did not go.</summary>
        StayedBehind = 3,
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct DoorResult {
        /// <summary>The npc's local refId.</summary>
        public uint RefId;
        public DoorResultKind Kind;
        /// <summary>Set for <see cref="DoorResultKind.LeftOnOwn"/>.</summary>
        public DoorDestination Destination;
    }

    [DeriveNativeBinding]
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct NativeBinding {
        public void* Target;
        /// <summary>(target, actor, 1 to simulate here or 0 to follow the network): nonzero when the mode changed.</summary>
        public delegate* unmanaged[Cdecl]<void*, nint, int, int> SetMode;
        /// <summary>(target, actor): the refId the actor fights, 0 for none.</summary>
        public delegate* unmanaged[Cdecl]<void*, nint, uint> GetCombatTarget;
        /// <summary>(target, actor, refId to fight).</summary>
        public delegate* unmanaged[Cdecl]<void*, nint, uint, void> StartCombat;
        /// <summary>Takes the oldest door result in the game's outbox; nonzero when there was one.</summary>
        public delegate* unmanaged[Cdecl]<void*, DoorResult*, int> TakeDoorResult;

        public unsafe bool IsValid =>
            (nint)Target != 0 &&
            (nint)SetMode != 0 &&
            (nint)GetCombatTarget != 0 &&
            (nint)StartCombat != 0 &&
            (nint)TakeDoorResult != 0;

        public void EnsureValid() => EnsureValid("NativeBinding");

        public unsafe void EnsureValid(string path) {
            Require((nint)Target, path, nameof(Target));
            Require((nint)SetMode, path, nameof(SetMode));
            Require((nint)GetCombatTarget, path, nameof(GetCombatTarget));
            Require((nint)StartCombat, path, nameof(StartCombat));
            Require((nint)TakeDoorResult, path, nameof(TakeDoorResult));
        }

        private static void Require(nint pointer, string path, string name) {
            if (pointer == 0) throw new InvalidOperationException($"{path}.{name} is null");
        }
    }
}
