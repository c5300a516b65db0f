using Friflo.Engine.ECS;
using Microsoft.Extensions.Logging;
using BraviLor.Native;
using BraviLor.Native.Container;
using OblivionMpCSharpMod.ECS.Components;
using OblivionMpCSharpMod.ECS.Registry;
using OblivionMpCSharpMod.ECS.Values;
using OblivionMpCSharpMod.GameEvents;
using OblivionMpCSharpMod.Interop.Systems;
using BraviLor.Api.ECS.Components;
using BraviLor.Api.Mapping.Data;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Relay.Common.Oblivion;
using BraviLor.Relay.Common.Oblivion.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Values;

namespace OblivionMpCSharpMod.ECS.Systems;

/// <summary>
/// Copies equipment between the networked component and the local game-side component in both
/// directions during gameplay, each item's form and poison and the weapon's poison swapped between
/// network and local form ids. Items whose forms cannot be resolved are dropped rather than sent or
/// applied.
/// </summary>
internal class EquipmentSyncSystem(
    OblivionMpEventBus eventBus,
    IComponentFieldMappingRegistry fieldMappingRegistry,
    DynamicFormRegistry formRegistry,
    ILogger logger
)
    : NativeQuerySystem<MetadataComponent, MappingComponent<IntPtr>, EquipmentComponent, LocalEquipmentComponent>(
        logger)
{
    /// <summary>
    /// Scratch buffers reused for every entity and cleared before each use, which avoids allocating
    /// per frame.
    /// </summary>
    private NativeList<InventoryEntry> _networkedItems = new(GameMemory.Instance);
    private NativeList<LocalInventoryEntry> _localItems = new(GameMemory.Instance);

    protected override void OnUpdateGroup()
    {
        if (!eventBus.IsGameplayLevel)
        {
            return;
        }

        base.OnUpdateGroup();
    }

    /// <summary>
    /// The order matters: incoming network data is first written into the local component, then the
    /// base system syncs with the game, and the game's result is sent back out.
    /// </summary>
    protected override void OnUpdate()
    {
        SyncNetworkedToLocal();
        base.OnUpdate();
        SyncLocalToNetworked();
    }

    private void SyncNetworkedToLocal()
    {
        Query.ForEachEntity((ref metadataComponent, ref mappingComponent, ref networkedComponent, ref localComponent,
            entity) =>
        {
            // Incoming data is skipped only when the field may not be synced to the game and local
            // items already exist. An empty local list is still filled, so a fresh entity gets its
            // initial equipment.
            if (!fieldMappingRegistry.CanSyncToGame<EquipmentComponent>(entity, out _) &&
                localComponent.ItemsCount != 0)
            {
                return;
            }

            _localItems.Clear();
            for (var i = 0; i < networkedComponent.ItemsCount; ++i)
            {
                var entry = networkedComponent.GetItems(i);
                if (TryResolveIncomingItem(in entry, out var localEntry))
                    _localItems.Add(localEntry);
            }

            // Items that failed to resolve are missing from this list, so the local inventory can
            // be shorter than the networked one.
            localComponent.SetItems(in _localItems);

            // If the poison cannot be resolved, the previous local poison is kept rather than
            // cleared.
            if (TryResolveIncomingFormId(networkedComponent.CurrentPoison, out var localPoison,
                    "the applied poison"))
            {
                localComponent.CurrentPoison = new FormId(localPoison);
            }
        });
    }

    private void SyncLocalToNetworked()
    {
        Query.ForEachEntity((ref metadata, ref mapping, ref networked, ref local, entity) =>
        {
            // Entities not yet mapped to a game object have no local state worth sending.
            if (mapping.GameObject == IntPtr.Zero)
            {
                return;
            }

            if (!fieldMappingRegistry.CanLoadFromGame<EquipmentComponent>(entity, out _))
            {
                return;
            }

            _networkedItems.Clear();
            for (var i = 0; i < local.ItemsCount; ++i)
            {
                var localEntry = local.GetItem(i);
                if (TryPrepareOutgoingItem(in localEntry, out var entry))
                    _networkedItems.Add(entry);
            }

            networked.SetItems(ref _networkedItems);

            // A zero poison means none is applied. It is sent as is, without a registry lookup, so
            // clearing the poison always propagates.
            if ((uint)local.CurrentPoison == 0)
            {
                networked.CurrentPoison = local.CurrentPoison;
            }
            else if (TryPrepareOutgoingFormId((uint)local.CurrentPoison, out var poisonNet,
                         "the applied poison"))
            {
                networked.CurrentPoison = poisonNet;
            }
        });
    }

    /// <summary>
    ///     Converts a network inventory entry to a local one, resolving its form ID to this client's.
    /// </summary>
    private bool TryResolveIncomingItem(in InventoryEntry entry, out LocalInventoryEntry localEntry)
    {
        // The non-ID fields are copied before resolution, but the entry is used only when the
        // method returns true.
        localEntry = new LocalInventoryEntry
        {
            Count = entry.Count,
            Worn = entry.Worn,
            Health = entry.Health,
            Charge = entry.Charge
        };
        if (!TryResolveIncomingFormId(entry.FormId, out var localFormId, "an inventory item"))
        {
            return false;
        }

        localEntry.FormId = localFormId;
        // A missing or unresolvable poison becomes 0 while the item itself is kept.
        localEntry.Poison = entry.Poison.Equals(default) ||
            !TryResolveIncomingFormId(entry.Poison, out var poison, "the applied poison")
                ? 0
                : poison;
        return true;
    }

    /// <summary>
    /// Converts a local inventory entry to a network one. Entries without a form ID are skipped.
    /// </summary>
    private bool TryPrepareOutgoingItem(in LocalInventoryEntry localEntry, out InventoryEntry entry)
    {
        entry = new InventoryEntry
        {
            Count = localEntry.Count,
            Worn = localEntry.Worn,
            Health = localEntry.Health,
            Charge = localEntry.Charge
        };

        // Form ID 0 marks an empty entry. It is skipped without logging, unlike a failed lookup.
        if (localEntry.FormId == 0)
        {
            return false;
        }

        if (!TryPrepareOutgoingFormId(localEntry.FormId, out var networkFormId, "an inventory item"))
        {
            return false;
        }

        entry.FormId = networkFormId;
        // An unresolvable poison is sent as default; the item still goes out.
        entry.Poison = localEntry.Poison == 0 ||
            !TryPrepareOutgoingFormId(localEntry.Poison, out var poison, "the applied poison")
                ? default
                : poison;
        return true;
    }

    /// <summary>
    ///     Converts a network form ID to the local form ID through the <see cref="DynamicFormRegistry"/>. Fails while the
    ///     form is still being materialized here or when its form entity is not found.
    /// </summary>
    private bool TryResolveIncomingFormId(NetworkFormId networkFormId, out uint localFormId, string what)
    {
        var lookup = formRegistry.TryGetLocalFormId(networkFormId, out localFormId);
        switch (lookup)
        {
            case DynamicFormLookupResult.Materialized:
                return true;
            // This is expected while the form is being created here, so it is logged only at debug
            // level. The item should resolve on a later frame.
            case DynamicFormLookupResult.Materializing:
                logger.LogDebug("Dynamic form {NetworkFormId} is still being materialized here, dropping {What}",
                    networkFormId, what);
                return false;
            case DynamicFormLookupResult.FormEntityNotFound:
                logger.LogError("No form entity {NetworkFormId} here, dropping {What}",
                    networkFormId, what);
                return false;
            // Any new lookup result must be handled explicitly, otherwise the sync throws.
            default:
                throw new ArgumentOutOfRangeException(nameof(lookup), lookup,
                    "Unhandled dynamic form lookup result");
        }
    }

    /// <summary>
    ///     Converts a local form ID to the network form ID through the <see cref="DynamicFormRegistry"/>. Fails when the
    ///     form has no form entity yet.
    /// </summary>
    private bool TryPrepareOutgoingFormId(uint localFormId, out NetworkFormId networkFormId, string what)
    {
        if (!formRegistry.TryGetFormNetId(localFormId, out networkFormId))
        {
            logger.LogError(
                "Dynamic form {FormId:X8} has no form entity yet, dropping {What}",
                localFormId,
                what);
            return false;
        }

        return true;
    }
}
