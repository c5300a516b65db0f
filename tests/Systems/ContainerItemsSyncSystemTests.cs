using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Native.LowLevel;
using BraviLor.Relay.Common.Oblivion;
using BraviLor.Relay.Common.Oblivion.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Values;
using Friflo.Engine.ECS;
using Microsoft.Extensions.Logging.Abstractions;
using OblivionMpCSharpMod.ECS.Components;
using OblivionMpCSharpMod.ECS.Systems;
using OblivionMpCSharpMod.ECS.Values;

namespace OblivionMpCSharpMod.Tests.Systems;

public unsafe class ContainerItemsSyncSystemTests
{
    /// <summary>
    /// Cleared and refilled by each callback, so it holds the latest local list.
    /// </summary>
    private static readonly List<LocalInventoryEntry> SeenByGame = [];

    /// <summary>Stands for the game: it reads the container's local list the way it lies in memory.</summary>
    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
    private static void OnContainer(void* target, MetadataComponent* meta, LocalRefIdComponent* refId,
        LocalContainerItemsComponent* local, RawEntity entity)
    {
        // Reinterprets the component as the InlineList type, which holds only while the list lies
        // at its start in that layout.
        var items = (InlineList<LocalInventoryEntry, Storage32<LocalInventoryEntry>>*)local;
        SeenByGame.Clear();
        for (var i = 0; i < items->Count; i++)
            SeenByGame.Add((*items)[i]);
    }

    [Fact]
    public void The_local_list_is_rebuilt_each_frame_from_the_synced_items_with_local_form_ids()
    {
        var sync = new SyncWorld();
        // The poison form entity already has local id 0xFF000A01, while the potion's 0 means it is
        // not made here yet.
        var poison = sync.FormEntity(900, 0xFF000A01);
        var potion = sync.FormEntity(901, 0);
        var system = new ContainerItemsSyncSystem(sync.EventBus, sync.Forms, NullLogger.Instance);
        sync.Root.Add(system);
        system.BindNative(new() { Target = (void*)1, Callback = &OnContainer });

        var chest = sync.Networked(10, SyncWorld.Other);
        var items = new ContainerItemsComponent();
        // A plain FormId passes as 0xA01, while the poison is named by network id and resolves to
        // 0xFF000A01.
        items.Items.Add(new InventoryEntry(new FormId(0xA01), 5) { Poison = new NetworkFormId { FormEntityNetId = poison } });
        // Named only by the potion's network id, whose local form id is still 0.
        items.Items.Add(new InventoryEntry(new NetworkFormId { FormEntityNetId = potion }, 2));
        chest.Set(items);
        chest.Set(new LocalRefIdComponent { RefId = 0x1234 });
        chest.Set(new LocalContainerItemsComponent());

        // The potion is still being made here, so the game holds only the poisoned stack.
        sync.Update();
        var stack = Assert.Single(SeenByGame);
        // The stack keeps count 5, and the potion entry is left out rather than passed with id 0.
        Assert.Equal((0xA01u, 5, 0xFF000A01u), (stack.FormId, stack.Count, stack.Poison));

        // Once the potion is here and the stack was taken elsewhere, the list is the potion alone.
        sync.NetManager.TryGetEntityByNetworkId(potion, out var potionEntity);
        // Setting the local id stands for the game having made the potion.
        potionEntity!.Value.GetComponent<LocalDynamicFormComponent>().FormId = 0xFF000A02;
        chest.GetComponent<ContainerItemsComponent>().Items.RemoveAt(0);
        sync.Update();
        var potions = Assert.Single(SeenByGame);
        // The poison is 0 because the potion entry names none.
        Assert.Equal((0xFF000A02u, 2, 0u), (potions.FormId, potions.Count, potions.Poison));
    }
}
