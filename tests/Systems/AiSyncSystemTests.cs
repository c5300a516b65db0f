/*
 * Drives AiSyncSystem in a SyncWorld and captures, through a callback standing for the game, the
 * local AI queue it passes on each update. Networked entities are set up with and without local
 * ref ids, and an npc gets intents naming them by network id or by ref id. The checks show how
 * each name becomes a local ref id and when the queue is not passed on.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using BraviLor.Api.ECS.Components;
using BraviLor.Api.Multiplayer.ECS.Values;
using BraviLor.Native.LowLevel;
using BraviLor.Relay.Common.Oblivion.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Values;
using Friflo.Engine.ECS;
using Microsoft.Extensions.Logging.Abstractions;
using OblivionMpCSharpMod.ECS.Components;
using OblivionMpCSharpMod.ECS.Systems;
using OblivionMpCSharpMod.ECS.Values;

namespace OblivionMpCSharpMod.Tests.Systems;

public unsafe class AiSyncSystemTests
{
    /// <summary>
    /// Overwritten by each OnAi call, so it shows the queue from the latest update only.
    /// </summary>
    private static readonly List<(uint Target, uint Location)> QueueSeenByGame = [];
    private static ushort _lastSeqSeenByGame;

    /// <summary>Stands for the game: it reads the npc's local queue the way it lies in memory.</summary>
    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
    private static void OnAi(void* target, MappingComponent<nint>* mapping, LocalRefIdComponent* refId,
        AiIntentComponent* intents, LocalAiIntentComponent* local, AiStateComponent* state, RawEntity entity)
    {
        // Reinterprets the component pointer as the InlineList type, which holds only while the
        // queue lies at the start of the component in that layout.
        var queue = (InlineList<LocalAiIntentEntry, Storage32<LocalAiIntentEntry>>*)local;
        QueueSeenByGame.Clear();
        for (var i = 0; i < queue->Count; i++)
            QueueSeenByGame.Add(((*queue)[i].TargetRefId, (*queue)[i].LocationRefId));
        _lastSeqSeenByGame = local->LastSeq;
    }

    [Fact]
    public void Targets_and_locations_become_local_ref_ids_and_a_queue_that_cannot_be_resolved_keeps_the_last_one()
    {
        var sync = new SyncWorld();
        // Adding it to sync.Root makes sync.Update run it, and BindNative gives it the callback it
        // calls.
        var system = new AiSyncSystem(sync.EventBus, sync.MappedField, sync.NetManager, sync.World, NullLogger.Instance);
        sync.Root.Add(system);
        system.BindNative(new() { Target = (void*)1, Callback = &OnAi });

        // A player here, a server-made actor here, and an entity spawned but with no actor yet.
        sync.Networked(20, SyncWorld.Other).Set(new LocalRefIdComponent { RefId = 0x5001 });
        // Carries server ref 0xFF000010, which the second intent names by ref id; it is expected
        // to resolve to this entity's local 0x5002.
        var serverMade = sync.Networked(21, SyncWorld.Other);
        serverMade.Set(new RefIdComponent { RefId = 0xFF000010 });
        serverMade.Set(new LocalRefIdComponent { RefId = 0x5002 });
        // A default LocalRefIdComponent has ref 0, which stands for an entity spawned without an
        // actor yet.
        sync.Networked(22, SyncWorld.Other).Set(new LocalRefIdComponent());

        var npc = sync.Networked(10, SyncWorld.Local);
        var intents = new AiIntentComponent { LastSeq = 7 };
        // Entity 20 resolves to its local 0x5001, while network id 99 was never created and so
        // gives 0 for the location.
        intents.Queue.Add(new AiIntentEntry { Seq = 6, TargetEntity = new NetworkId(20), LocationEntity = new NetworkId(99) });
        // No entity holds 0x00012345, so this location passes unchanged.
        intents.Queue.Add(new AiIntentEntry { Seq = 7, TargetRefId = 0xFF000010, LocationRefId = 0x00012345 });
        npc.Set(intents);
        npc.Set(new MappingComponent<nint>(0x100));
        npc.Set(new LocalRefIdComponent { RefId = 0x5003 });
        npc.Set(new LocalAiIntentComponent());
        npc.Set(new AiStateComponent());

        sync.Update();
        // An entity not spawned here resolves to 0; a load-order ref passes as it is.
        Assert.Equal([(0x5001u, 0u), (0x5002u, 0x00012345u)], QueueSeenByGame);
        // The last sequence 7 is copied from the networked intents.
        Assert.Equal(7, _lastSeqSeenByGame);

        // An intent naming an entity spawned without its actor holds the whole queue back.
        ref var queued = ref npc.GetComponent<AiIntentComponent>();
        // Entity 22 has local ref 0, so this intent cannot be resolved.
        queued.Queue.Add(new AiIntentEntry { Seq = 8, TargetEntity = new NetworkId(22) });
        queued.LastSeq = 8;
        sync.Update();
        Assert.Equal([(0x5001u, 0u), (0x5002u, 0x00012345u)], QueueSeenByGame);
        // LastSeq is now 8 but the game still reads 7, so nothing from this update reached the
        // local component.
        Assert.Equal(7, _lastSeqSeenByGame);
    }
}
