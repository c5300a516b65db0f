/*
 * Tests that the equipment sync system translates form ids in both directions, with a native
 * callback standing in for the game. The test builds a sync world with two form entities, one
 * resolved to a local form and one not. It binds the callback, adds a remote-owned and a locally
 * owned entity, and runs one update. It then checks what the game was given for the remote entity
 * and what is sent for the local one.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using BraviLor.Api.ECS.Components;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Native.Container;
using BraviLor.Relay.Common.Oblivion;
using BraviLor.Relay.Common.Oblivion.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Values;
using Friflo.Engine.ECS;
using Microsoft.Extensions.Logging.Abstractions;
using OblivionMpCSharpMod.ECS.Components;
using OblivionMpCSharpMod.ECS.Systems;
using OblivionMpCSharpMod.ECS.Values;

namespace OblivionMpCSharpMod.Tests.Systems;

public unsafe class EquipmentSyncSystemTests
{
    /// <summary>
    /// A load-order form: it has no form entity, so it travels as its own id.
    /// </summary>
    private const uint Sword = 0x00000A01;
    private const uint Nightshade = 0x00000B02;
    /// <summary>
    /// A run-time form, matched below to form entity 900, so it travels as that entity's net id.
    /// </summary>
    private const uint LocalPotion = 0xFF000A01;

    /// <summary>Stands for the game: it wears what it is given, and its own actor holds a poisoned potion and an unshared form.</summary>
    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
    private static void OnEquipment(void* target, MetadataComponent* meta, MappingComponent<nint>* mapping,
        EquipmentComponent* networked, LocalEquipmentComponent* local, RawEntity entity)
    {
        // Remote entities are left as the system wrote them from the network, so their local
        // component can be checked.
        if (meta->Owner != SyncWorld.Local)
            return;
        var items = new NativeList<LocalInventoryEntry>(2);
        items.Add(new LocalInventoryEntry { FormId = LocalPotion, Count = 3, Poison = Nightshade });
        // No form entity knows this form, so it must be missing from what is sent.
        items.Add(new LocalInventoryEntry { FormId = 0xFF00BEEF, Count = 1 });
        local->SetItems(in items);
        // A cleared weapon poison, expected to be sent as the default value.
        local->CurrentPoison = new FormId(0);
    }

    [Fact]
    public void Items_and_poisons_go_both_ways_with_form_ids_translated_and_unresolved_items_dropped()
    {
        var sync = new SyncWorld();
        var potion = sync.FormEntity(900, LocalPotion);
        // A local form id of 0 means this entity is not yet made here, so an incoming item naming
        // it cannot be resolved.
        var unmaterialized = sync.FormEntity(901, 0);
        var system = new EquipmentSyncSystem(sync.EventBus, sync.MappedField, sync.Forms, NullLogger.Instance);
        sync.Root.Add(system);
        system.BindNative(new() { Target = (void*)1, Callback = &OnEquipment });

        var remote = sync.Networked(10, SyncWorld.Other);
        var remoteEquipment = new EquipmentComponent { CurrentPoison = new NetworkFormId { FormEntityNetId = potion } };
        remoteEquipment.AddItems(new InventoryEntry(new FormId(Sword), 1) { Worn = 1, Poison = new NetworkFormId { FormEntityNetId = potion } });
        remoteEquipment.AddItems(new InventoryEntry(new NetworkFormId { FormEntityNetId = unmaterialized }, 1));
        remote.Set(remoteEquipment);
        remote.Set(new LocalEquipmentComponent());
        remote.Set(new MappingComponent<nint>(0x100));

        var own = sync.Networked(11, SyncWorld.Local);
        var ownEquipment = new EquipmentComponent { CurrentPoison = new NetworkFormId { FormEntityNetId = potion } };
        // The game's report replaces this starting list: the sword is not sent, and the potion
        // with count 3 is.
        ownEquipment.AddItems(new InventoryEntry(new FormId(Sword), 1));
        own.Set(ownEquipment);
        own.Set(new LocalEquipmentComponent());
        own.Set(new MappingComponent<nint>(0x200));

        // One update handles both directions: network to game for entity 10, and game to network
        // for entity 11.
        sync.Update();

        // Incoming: the potion's form entity becomes the local form, for the item's and the weapon's poison alike.
        var local = remote.GetComponent<LocalEquipmentComponent>();
        // Two items arrived, but the one naming entity 901 is dropped.
        Assert.Equal(1, local.ItemsCount);
        Assert.Equal(Sword, local.GetItem(0).FormId);
        Assert.Equal(1, local.GetItem(0).Worn);
        Assert.Equal(LocalPotion, local.GetItem(0).Poison);
        Assert.Equal(new FormId(LocalPotion), local.CurrentPoison);

        // Outgoing: the local potion goes as its form entity, the poison from the load order as itself,
        // the form with no entity is left out and the cleared weapon poison is sent as none.
        var sent = own.GetComponent<EquipmentComponent>();
        Assert.Equal(1, sent.ItemsCount);
        Assert.Equal(potion, sent.GetItems(0).FormId.FormEntityNetId);
        Assert.Equal(3, sent.GetItems(0).Count);
        Assert.Equal(new NetworkFormId { FormId = new FormId(Nightshade) }, sent.GetItems(0).Poison);
        Assert.Equal(default, sent.CurrentPoison);
    }
}
