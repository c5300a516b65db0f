using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using BraviLor.Api.ECS.Components;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Components;
using Friflo.Engine.ECS;
using Microsoft.Extensions.Logging.Abstractions;
using OblivionMpCSharpMod.ECS.Components;
using OblivionMpCSharpMod.ECS.Managers;
using OblivionMpCSharpMod.ECS.Registry;
using OblivionMpCSharpMod.ECS.Systems;

namespace OblivionMpCSharpMod.Tests.Systems;

[Collection(nameof(ActorGameCollection))]
public unsafe class CellActorSyncSystemTests
{
    /// <summary>
    /// Overwritten by each NotifyUnmappedActors call, so it holds only the latest list.
    /// </summary>
    private static readonly List<uint> RefsWithEntities = [];

    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
    private static uint FindBaseId(void* target, uint refId) => 0;

    /// <summary>Only the chest is loaded in the game.</summary>
    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
    private static nint FindOwner(void* target, uint refId) => refId == 0x00020001 ? 0x500 : 0;

    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
    private static void NotifyUnmappedActors(void* target, uint* refIds, int count)
    {
        RefsWithEntities.Clear();
        for (var i = 0; i < count; i++)
            RefsWithEntities.Add(refIds[i]);
    }

    /// <summary>
    /// Each entity starts unlinked, with an unsynced LocalSyncedComponent, a zero mapping and an
    /// empty local ref, and is scoped to the given cell.
    /// </summary>
    private static Entity InCell(SyncWorld sync, ulong netId, uint refId, Entity cell)
    {
        var entity = sync.Networked(netId, SyncWorld.Other);
        entity.Set(new RefIdComponent { RefId = refId });
        entity.Set(new LocalSyncedComponent());
        entity.Set(new MappingComponent<nint>(0));
        entity.Set(new LocalRefIdComponent());
        entity.Set(new InScopeComponent { ScopeEntity = cell });
        return entity;
    }

    [Fact]
    public void An_entity_links_to_its_refs_actor_which_no_second_entity_can_take_and_a_missing_actor_is_brought_once()
    {
        var sync = new SyncWorld();
        var actors = ActorGame.Create();
        var tesUe = new TesUeRegistry();
        tesUe.BindNative(new() { Target = (void*)1, FindBaseId = &FindBaseId, FindOwner = &FindOwner });
        var discovery = new CellDiscoveryManager(sync.Rpc(actors), null!, sync.ClientState, NullLogger.Instance);
        discovery.BindNative(new() { Target = (void*)1, NotifyUnmappedActors = &NotifyUnmappedActors });
        var archetypes = new ClientOblivionMpArchetypeRegistration();
        // The registration is filled into sync.World before the system that takes it is built.
        archetypes.Register(sync.World);
        sync.Root.Add(new CellActorSyncSystem(sync.EventBus, NullLogger.Instance, tesUe, actors, sync.Forms, discovery,
            sync.Ownership, archetypes, sync.World));

        var cell = sync.World.CreateEntity();
        cell.Set(new CellDiscoveryComponent { IsDiscovered = true });
        var chest = InCell(sync, 10, 0x00020001, cell);
        // Shares the chest's ref, so only one of the two can take actor 0x500.
        var duplicate = InCell(sync, 11, 0x00020001, cell);
        // FindOwner gives 0 for ref 0x00020002, so there is no actor to attach.
        var away = InCell(sync, 12, 0x00020002, cell);

        // The update runs its pass once in ten frames, starting with the first.
        for (var frame = 0; frame < 11; frame++)
            sync.Update();

        // The chest is attached to actor 0x500 with its own ref as ref id, and the duplicate adds
        // no call.
        Assert.Equal([$"attach {chest.Id} 0x500 00020001", "bring 00020002"], ActorGame.Calls);
        Assert.Equal((0x500, 0x00020001u), (chest.GetComponent<MappingComponent<nint>>().GameObject, chest.GetComponent<LocalRefIdComponent>().RefId));
        Assert.False(duplicate.GetComponent<LocalSyncedComponent>().IsSynced);
        Assert.False(away.GetComponent<LocalSyncedComponent>().IsSynced);
        // Sorting keeps the check apart from the order the refs are listed in; the chest's ref
        // appears once even though two entities hold it.
        Assert.Equal([0x00020001u, 0x00020002u], RefsWithEntities.Order());
    }
}
