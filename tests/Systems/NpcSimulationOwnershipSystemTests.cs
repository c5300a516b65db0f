/*
 * Tests that an NPC ownership system reports door outcomes to the server and sets whether each NPC
 * is simulated in this game, driving it through unmanaged stub functions. The stubs keep their
 * state in static fields: queued door results, per-actor modes, the actors found for ref ids, and
 * a log of game calls. Start clears that state and builds one SyncWorld with the system added
 * ahead of its receive system. It then binds the stubs and places the local character, ref 0x14,
 * in exterior cell 3,4. Each test queues inputs, calls Update, and reads the stubs and the
 * recorded server messages.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using BraviLor.Api.ECS.Components;
using BraviLor.Api.Idents;
using BraviLor.Relay.Common.Oblivion;
using BraviLor.Relay.Common.Oblivion.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Values;
using Friflo.Engine.ECS;
using OblivionMP.SDK.Common;
using OblivionMpCSharpMod.ECS.Components;
using OblivionMpCSharpMod.ECS.Registry;
using OblivionMpCSharpMod.ECS.Systems;
using static OblivionMpCSharpMod.ECS.Systems.NpcSimulationOwnershipSystem;

namespace OblivionMpCSharpMod.Tests.Systems;

/// <summary>
/// Shares a collection with the other tests that use ActorGame, so xUnit runs them one at a time
/// rather than in parallel over the same static state.
/// </summary>
[Collection(nameof(ActorGameCollection))]
public unsafe class NpcSimulationOwnershipSystemTests
{
    /// <summary>
    /// Door results the game hands out, oldest first; a test fills it before an update.
    /// </summary>
    private static readonly Queue<DoorResult> DoorResults = new();
    /// <summary>
    /// Last simulation mode set for each actor pointer; the tests read 1 as simulated here and 0 as
    /// not.
    /// </summary>
    private static readonly Dictionary<nint, int> Modes = [];
    /// <summary>
    /// Ref ids for which the owner lookup finds an actor; any other ref id resolves to 0.
    /// </summary>
    private static readonly Dictionary<uint, nint> Pawns = [];
    /// <summary>
    /// The system's combat calls into the game, logged as text.
    /// </summary>
    private static readonly List<string> Game = [];
    private static uint _combatTarget;

    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
    private static int SetMode(void* target, nint actor, int simulated)
    {
        // An actor not seen before counts as mode 0, so a first call with 0 stores 0 and returns
        // 0, while a first call with 1 returns 1.
        var changed = Modes.GetValueOrDefault(actor) != simulated;
        Modes[actor] = simulated;
        return changed ? 1 : 0;
    }

    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
    private static uint GetCombatTarget(void* target, nint actor) => _combatTarget;

    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
    private static void StartCombat(void* target, nint actor, uint refId) => Game.Add($"combat 0x{actor:X} {refId:X8}");

    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
    private static int TakeDoorResult(void* target, DoorResult* result)
    {
        // Writes one queued result and returns 1, or returns 0 once the queue is empty; all five
        // results queued in the first test are taken in one update.
        if (!DoorResults.TryDequeue(out var next))
            return 0;
        *result = next;
        return 1;
    }

    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
    private static uint FindBaseId(void* target, uint refId) => 0;

    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
    private static nint FindOwner(void* target, uint refId) => Pawns.GetValueOrDefault(refId);

    private static SyncWorld Start()
    {
        // The static stub state outlives a test, so each test starts by clearing it.
        DoorResults.Clear();
        Modes.Clear();
        Pawns.Clear();
        Game.Clear();
        _combatTarget = 0;
        var sync = new SyncWorld();
        sync.ClientState.SetJoinedArea(new AreaId("Tamriel"), sync.World.CreateEntity());
        var actors = ActorGame.Create();
        var tesUe = new TesUeRegistry();
        tesUe.BindNative(new() { Target = (void*)1, FindBaseId = &FindBaseId, FindOwner = &FindOwner });
        var system = new NpcSimulationOwnershipSystem(sync.Ownership, sync.EventBus, sync.World, sync.Rpc(actors), sync.Relay,
            sync.ClientState, tesUe, actors);
        // The system is added before Receive, so the messages it queues in a frame are sent in
        // that same frame.
        sync.Root.Add(system);
        sync.Root.Add(sync.Receive);
        system.BindNative(new()
        {
            Target = (void*)1,
            SetMode = &SetMode,
            GetCombatTarget = &GetCombatTarget,
            StartCombat = &StartCombat,
            TakeDoorResult = &TakeDoorResult,
        });

        var character = sync.Networked(1, SyncWorld.Local);
        character.Set(new MainCharacterComponent { PlayerId = SyncWorld.Local });
        // Ref 0x14 is the target the second test sets to start a fight, and cell 3,4 is where an
        // unmapped actor is announced.
        character.Set(new LocalRefIdComponent { RefId = 0x14 });
        character.Set(new ParentCellComponent { Kind = ParentCellKind.Exterior, X = 3, Y = 4 });
        return sync;
    }

    private static Entity Npc(SyncWorld sync, ulong netId, PlayerId owner, uint localRefId, uint refId)
    {
        var npc = sync.Networked(netId, owner);
        // The mapping holds the local ref id itself as the actor pointer, which is why the asserts
        // look up Modes[0x5001].
        npc.Set(new MappingComponent<nint>((nint)localRefId));
        npc.Set(new LocalRefIdComponent { RefId = localRefId });
        npc.Set(new LocalSyncedComponent { IsSynced = true });
        npc.Set(new RefIdComponent { RefId = refId });
        npc.Set(new AiStateComponent());
        return npc;
    }

    private static DoorResult Door(DoorResultKind kind, uint refId, string area = "", int x = 0, int y = 0)
    {
        // The destination is always exterior, and the area bytes after the written text stay zero.
        var result = new DoorResult { Kind = kind, RefId = refId, Destination = { IsExterior = 1, CellX = x, CellY = y } };
        // An area longer than 255 ASCII bytes makes GetBytes throw.
        Encoding.ASCII.GetBytes(area, new Span<byte>(result.Destination.AreaId, 255));
        return result;
    }

    [Fact]
    public void Door_results_reach_the_server_and_followers_standing_here_without_an_entity_are_announced_until_the_area_is_left()
    {
        var sync = Start();
        Npc(sync, 10, SyncWorld.Local, 0x5001, 0xFF000010);
        // This first update lets the system see the npc before any door result exists.
        sync.Update();

        // 0x5002 now has an actor but no entity; 0x5003 has neither.
        Pawns[0x5002] = 0x200;
        DoorResults.Enqueue(Door(DoorResultKind.FollowedLocalPlayer, 0x5001));
        DoorResults.Enqueue(Door(DoorResultKind.FollowedLocalPlayer, 0x5002));
        DoorResults.Enqueue(Door(DoorResultKind.FollowedLocalPlayer, 0x5003));
        DoorResults.Enqueue(Door(DoorResultKind.LeftOnOwn, 0x00020002, "Anvil", 1, 2));
        DoorResults.Enqueue(Door(DoorResultKind.StayedBehind, 0x00020003));
        sync.Update();

        // The npc with an entity goes by its server refId and is settled; the one standing here with
        // no entity is announced in our cell; the one not here yet waits.
        var here = new FullCellId(new AreaId("Tamriel"), OblivionCellIds.Exterior(3, 4));
        // Each verb lays out its payload in a different order: a leave carries the refId and then
        // the cell, an unmapped actor carries the cell and then the refId. Reads advance the
        // reader, so they must follow that order.
        var sent = sync.SentToServer.Select(message => message.Verb switch
        {
            CoreRpcContracts.NpcLeftThroughDoor => $"left {message.Payload.GetUInt():X8} {Cell(message.Payload)}",
            CoreRpcContracts.DiscoveredUnmappedActor => $"unmapped {Cell(message.Payload)} {message.Payload.GetUInt():X8}",
            var verb => $"{verb} {message.Payload.GetUInt():X8}",
        });
        // 0x5001 has an entity, so it is reported by server refId FF000010; the others go by local
        // ref. The announcement of 0x5002 comes after all the door messages.
        Assert.Equal([
            $"{CoreRpcContracts.NpcFollowedThroughDoor} FF000010",
            $"{CoreRpcContracts.NpcFollowedThroughDoor} 00005002",
            $"{CoreRpcContracts.NpcFollowedThroughDoor} 00005003",
            $"left 00020002 {new FullCellId(new AreaId("Anvil"), OblivionCellIds.Exterior(1, 2))}",
            $"{CoreRpcContracts.NpcStayedBehind} 00020003",
            $"unmapped {here} 00005002",
        ], sent);

        // Once the player left the area, the follower that never showed up is no longer looked for.
        sync.SentToServer.Clear();
        sync.ClientState.SetLeftArea();
        // Leaving and rejoining, then giving 0x5003 an actor, shows that a follower still pending
        // when the area was left is never announced.
        sync.Update();
        sync.ClientState.SetJoinedArea(new AreaId("Tamriel"), sync.World.CreateEntity());
        Pawns[0x5003] = 0x300;
        sync.Update();
        Assert.Empty(sync.SentToServer);
    }

    [Fact]
    public void An_npc_is_simulated_by_its_owners_game_and_a_copy_that_left_on_its_own_is_disabled_once()
    {
        var sync = Start();
        var npc = Npc(sync, 10, SyncWorld.Other, 0x5001, 0xFF000010);
        var copy = Npc(sync, 11, SyncWorld.Other, 0x5002, 0x00020004);
        copy.Set(new DoorFollowComponent { Result = DoorFollowResult.LeftOnOwn });
        sync.Update();
        sync.Update();
        // The npc is owned by Other, so its mode is 0; the entry exists even though SetMode
        // reported no change.
        Assert.Equal(0, Modes[0x5001]);
        // Two updates and a single entry show that the copy is disabled only once.
        Assert.Equal(["disable 00020004"], ActorGame.Calls);

        // Taken over while the copy was fighting the local player: the fight goes on here.
        npc.GetComponent<BraviLor.Api.Multiplayer.ECS.Components.MetadataComponent>().Owner = SyncWorld.Local;
        // 0x14 is the local character's ref, so the npc now fights the local player.
        _combatTarget = 0x14;
        sync.Update();
        sync.Update();
        Assert.Equal(1, Modes[0x5001]);
        // One entry over two updates: combat starts once, and the mode flips to 1 at the same
        // time.
        Assert.Equal(["combat 0x5001 00000014"], Game);
    }

    private static FullCellId Cell(LiteNetLib.Utils.NetDataReader reader)
    {
        // Reads the cell from the reader's current position and moves past it.
        var cell = default(FullCellId);
        cell.Deserialize(reader);
        return cell;
    }
}
