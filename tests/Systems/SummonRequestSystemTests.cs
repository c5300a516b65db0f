/*
 * Tests that a summon request system forwards the game's summon requests to the server. It keeps
 * or claims the summoned actor while the summon is owned here, sets its aggression once, and
 * reports the end once. Stubs read from static queues for requests and ended ids, and log claims,
 * forgets and aggression calls. Start clears that state, sets the local player ref to 0x14, and
 * builds the system over one SyncWorld, added ahead of its receive system. It then places the
 * local character in exterior cell 3,4.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using BraviLor.Api.ECS.Components;
using BraviLor.Api.Idents;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Relay.Common.Oblivion;
using BraviLor.Relay.Common.Oblivion.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Values;
using BraviLor.Relay.Common.Oblivion.Rpc;
using Friflo.Engine.ECS;
using OblivionMP.SDK.Common;
using OblivionMpCSharpMod.ECS.Components;
using OblivionMpCSharpMod.ECS.Systems;

namespace OblivionMpCSharpMod.Tests.Systems;

/// <summary>
/// Shares a collection with the other ActorGame tests, so they do not run in parallel over its
/// static state.
/// </summary>
[Collection(nameof(ActorGameCollection))]
public unsafe class SummonRequestSystemTests
{
    private static readonly Queue<SummonRequestEvent> Requests = new();
    private static readonly Queue<uint> Ended = new();
    private static readonly List<string> Game = [];

    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
    private static int TakeRequest(void* target, SummonRequestEvent* request)
    {
        if (!Requests.TryDequeue(out var next))
            return 0;
        *request = next;
        return 1;
    }

    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
    private static int TakeEnded(void* target, uint* requestId)
    {
        if (!Ended.TryDequeue(out var next))
            return 0;
        *requestId = next;
        return 1;
    }

    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
    private static byte Claim(void* target, uint refId, uint localRefId, nint* actor)
    {
        // Always succeeds and hands back actor 0x900, which replaces the mapping's 0x300 in the
        // second test.
        Game.Add($"claim {localRefId:X8}");
        *actor = 0x900;
        return 1;
    }

    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
    private static byte Forget(void* target, uint refId, uint localRefId)
    {
        Game.Add($"forget {localRefId:X8}");
        return 1;
    }

    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
    private static void ApplyPlayerSummonAggression(void* target, uint refId, uint localRefId, uint effectId,
        uint masterRefId, AggressionLocationMode mode) => Game.Add($"aggression {localRefId:X8} after {masterRefId:X8} {mode}");

    private static (SyncWorld Sync, Entity Character) Start()
    {
        Requests.Clear();
        Ended.Clear();
        Game.Clear();
        var sync = new SyncWorld();
        sync.ClientState.SetJoinedArea(new AreaId("Tamriel"), sync.World.CreateEntity());
        var actors = ActorGame.Create();
        // Request 7's master ref 0x14 matches this value, so that request counts as the player's
        // own.
        ActorGame.LocalPlayerRefId = 0x14;
        var system = new SummonRequestSystem(sync.ClientState, sync.Ownership, sync.EventBus, actors, sync.World,
            sync.Rpc(actors), sync.Relay);
        sync.Root.Add(system);
        sync.Root.Add(sync.Receive);
        system.BindNative(new()
        {
            Target = (void*)1,
            TakeRequest = &TakeRequest,
            TakeEnded = &TakeEnded,
            Claim = &Claim,
            Forget = &Forget,
            ApplyPlayerSummonAggression = &ApplyPlayerSummonAggression,
        });

        var character = sync.Networked(1, SyncWorld.Local);
        character.Set(new MainCharacterComponent { PlayerId = SyncWorld.Local });
        character.Set(new ParentCellComponent { Kind = ParentCellKind.Exterior, X = 3, Y = 4 });
        return (sync, character);
    }

    private static Entity Summon(SyncWorld sync, ulong netId, PlayerId owner, PlayerId master, uint requestId, uint localRefId)
    {
        var summon = sync.Networked(netId, owner);
        summon.Set(new SummonedByComponent { MasterPlayer = master, RequestId = requestId });
        // 0x300 is the mapped actor until a claim replaces it.
        summon.Set(new MappingComponent<nint>(0x300));
        summon.Set(new LocalRefIdComponent { RefId = localRefId });
        // For local ref 0x5100 this gives 0xFF005100, the ref the asserts expect ActorGame to
        // keep.
        summon.Set(new RefIdComponent { RefId = 0xFF000000 | localRefId });
        return summon;
    }

    [Fact]
    public void Own_summons_are_requested_in_the_players_cell_followed_while_they_last_and_ended_once()
    {
        var (sync, _) = Start();
        var npc = sync.Networked(5, SyncWorld.Other);
        // This npc is known locally as 0x5010 and to the server as 0xFF000020.
        npc.Set(new LocalRefIdComponent { RefId = 0x5010 });
        npc.Set(new RefIdComponent { RefId = 0xFF000020 });
        Requests.Enqueue(new SummonRequestEvent { MasterRefId = 0x14, Request = new SummonRequestData { RequestId = 7, EffectId = 0xE1 } });
        // Request 8's master is the npc, not the player.
        Requests.Enqueue(new SummonRequestEvent { MasterRefId = 0x5010, Request = new SummonRequestData { RequestId = 8 } });

        sync.Update();

        // The player's summon goes by the player, the npc's by the refId the server knows the npc by.
        Assert.Equal(2, sync.SentToServer.Count);
        // The payload holds the cell, the player's raw id, the npc's server refId, and then the
        // request data, read in that order.
        var requests = sync.SentToServer.Select(sent =>
        {
            Assert.Equal(CoreRpcContracts.SummonRequested, sent.Verb);
            var cell = default(FullCellId);
            cell.Deserialize(sent.Payload);
            return (cell, sent.Payload.GetUInt(), sent.Payload.GetUInt(), SummonRequestData.Deserialize(sent.Payload).RequestId);
        }).ToList();
        var here = new FullCellId(new AreaId("Tamriel"), OblivionCellIds.Exterior(3, 4));
        // The player's request carries the player's id and refId 0; the npc's carries 0 and the
        // npc's server refId. Both are placed in the local character's cell.
        Assert.Equal([(here, SyncWorld.Local.RawValue, 0u, 7u), (here, 0u, 0xFF000020u, 8u)], requests);

        // Its entity comes: the actor is kept and it takes the player's side, once.
        var summon = Summon(sync, 30, SyncWorld.Local, SyncWorld.Local, 7, 0x5100);
        sync.Update();
        sync.Update();
        // Two updates and one keep: the summon's actor is kept only once.
        Assert.Equal([$"keep {summon.Id} as FF005100"], ActorGame.Calls);
        // The master is the local player, so the aggression uses LocalPlayer mode.
        Assert.Equal(["aggression 00005100 after 00000014 LocalPlayer"], Game);

        // The game ends it: the kept actor is let go and the server told, once, while the entity lingers.
        sync.SentToServer.Clear();
        Ended.Enqueue(7);
        sync.Update();
        sync.Update();
        Assert.Equal([$"keep {summon.Id} as FF005100", "forget kept FF005100"], ActorGame.Calls);
        // The end is reported once even though the entity still exists across two updates.
        var ended = Assert.Single(sync.SentToServer);
        Assert.Equal((CoreRpcContracts.SummonEnded, 7u), (ended.Verb, ended.Payload.GetUInt()));
    }

    [Fact]
    public void Another_players_summon_simulated_here_is_claimed_by_its_master_and_let_go_when_it_moves_on()
    {
        var (sync, _) = Start();
        var puppet = sync.Networked(2, SyncWorld.Other);
        // This puppet of Other's character supplies the master ref 0x5300.
        puppet.Set(new MainCharacterComponent { PlayerId = SyncWorld.Other });
        puppet.Set(new LocalRefIdComponent { RefId = 0x5300 });
        // Owned locally but summoned by Other, so it is claimed here instead of kept through
        // ActorGame.
        var summon = Summon(sync, 40, SyncWorld.Local, SyncWorld.Other, 3, 0x5200);

        sync.Update();
        sync.Update();
        Assert.Equal(["claim 00005200", "aggression 00005200 after 00005300 Puppet"], Game);
        Assert.Equal(0x900, summon.GetComponent<MappingComponent<nint>>().GameObject);

        // Once the summon's owner is Other, it is no longer simulated here, so the next update
        // forgets it.
        summon.GetComponent<MetadataComponent>().Owner = SyncWorld.Other;
        sync.Update();
        Assert.Equal("forget 00005200", Game[^1]);
        Assert.Empty(ActorGame.Calls);
    }
}
