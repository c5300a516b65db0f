/*
 * Runs DroppedItemExtraDataSyncSystem on a dropped item whose poison names a form entity by
 * network id, and records the poison id the game callback sees. The local poison stays 0 while
 * that form has no local id and takes the form's id once it is set.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Values;
using Friflo.Engine.ECS;
using Microsoft.Extensions.Logging.Abstractions;
using OblivionMpCSharpMod.ECS.Components;
using OblivionMpCSharpMod.ECS.Systems;

namespace OblivionMpCSharpMod.Tests.Systems;

public unsafe class DroppedItemExtraDataSyncSystemTests
{
    /// <summary>
    /// Written by each callback from the local component.
    /// </summary>
    private static uint _poisonSeenByGame;

    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
    private static void OnDroppedItem(void* target, MetadataComponent* meta, LocalRefIdComponent* refId,
        DroppedItemExtraDataComponent* extraData, LocalDroppedItemExtraDataComponent* local, StackCountComponent* count,
        RawEntity entity) => _poisonSeenByGame = local->Poison;

    [Fact]
    public void The_game_gets_the_poison_by_its_local_form_once_the_form_is_here()
    {
        var sync = new SyncWorld();
        var poison = sync.FormEntity(900, 0);
        var system = new DroppedItemExtraDataSyncSystem(sync.EventBus, sync.Forms, NullLogger.Instance);
        sync.Root.Add(system);
        system.BindNative(new() { Target = (void*)1, Callback = &OnDroppedItem });

        var item = sync.Networked(10, SyncWorld.Other);
        item.Set(new LocalRefIdComponent());
        item.Set(new DroppedItemExtraDataComponent(-1, -1) { Poison = new NetworkFormId { FormEntityNetId = poison } });
        item.Set(new LocalDroppedItemExtraDataComponent());
        item.Set(new StackCountComponent());

        // Set to 1 first so that reading 0 after the update shows the callback wrote 0, not that
        // it was never called.
        _poisonSeenByGame = 1;
        sync.Update();
        Assert.Equal(0u, _poisonSeenByGame);

        sync.NetManager.TryGetEntityByNetworkId(poison, out var form);
        // Stands for the game having made the poison form.
        form!.Value.GetComponent<LocalDynamicFormComponent>().FormId = 0xFF000A01;
        sync.Update();
        Assert.Equal(0xFF000A01u, _poisonSeenByGame);
    }
}
