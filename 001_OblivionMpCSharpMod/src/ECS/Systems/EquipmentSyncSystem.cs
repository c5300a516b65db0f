using Friflo.Engine.ECS;
using Microsoft.Extensions.Logging;
using OblivionMpCSharpMod.ECS.Components;
using OblivionMpCSharpMod.ECS.Registry;
using OblivionMpCSharpMod.ECS.Values;
using OblivionMpCSharpMod.Interop.Systems;
using BraviLor.Api.Mapping.Data;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Values;
using BraviLor.Native.Container;
using BraviLor.Api.ECS.Components;

namespace OblivionMpCSharpMod.ECS.Systems;

/// <summary>
/// Keeps the equipment in sync, with each item's form ID swapped for the local one.
/// </summary>
internal class EquipmentSyncSystem : NativeQuerySystem<
    MetadataComponent,
    MappingComponent<nint>,
    EquipmentComponent,
    LocalEquipmentComponent>
{
    private readonly OblivionMpEventBus _eventBus;
    private readonly IComponentFieldMappingRegistry _mappingRegistry;
    private readonly DynamicFormRegistry _dynamicForms;
    private readonly ILogger _logger;
    
    private NativeList<InventoryEntry> _networkedItems;
    private NativeList<LocalInventoryEntry> _localItems;
    
    protected override void OnUpdateGroup()
    {
        if (!_eventBus.IsGameplayLevel)
            return;
        
        base.OnUpdateGroup();
    }
    
    protected override void OnUpdate()
    {
        // Order matters: incoming equipment is resolved into the local component before
        // base.OnUpdate, and the networked copy is rebuilt after it from what the update left
        // there.
        SyncNetworkedToLocal();
        base.OnUpdate();
        SyncLocalToNetworked();
    }
    
    private void SyncNetworkedToLocal()
    {
        Query.ForEachEntity((
            ref MetadataComponent _,
            ref MappingComponent<nint> _,
            ref EquipmentComponent equipment,
            ref LocalEquipmentComponent local,
            Entity entity) =>
        {
            // Skips entities that may not sync to the game, unless the local list is still empty;
            // an empty list is filled regardless.
            if (!_mappingRegistry.CanSyncToGame<EquipmentComponent>(entity, out _)
                && local.ItemsCount is not 0)
                return;
            
            // One buffer is shared by all entities, so it is cleared first to keep items from
            // leaking between them.
            _localItems.Clear();
            for (var i = 0; i < equipment.ItemsCount; i++)
            {
                var entry = equipment.GetItems(i);
                // Unresolved items are left out, so the local list can be shorter than the
                // networked one.
                if (TryResolveIncomingItem(in entry, out var localEntry))
                    _localItems.Add(localEntry);
            }
            
            local.SetItems(in _localItems);
        });
    }
    
    private void SyncLocalToNetworked()
    {
        Query.ForEachEntity((
            ref MetadataComponent meta,
            ref MappingComponent<nint> mapping,
            ref EquipmentComponent equipment,
            ref LocalEquipmentComponent local,
            Entity entity) =>
        {
            // With no game object mapped there is nothing to read back.
            if (mapping.GameObject == nint.Zero)
                return;
            
            if (!_mappingRegistry.CanLoadFromGame<EquipmentComponent>(entity, out _))
                return;
            
            _networkedItems.Clear();
            for (var i = 0; i < local.ItemsCount; i++)
            {
                var localEntry = local.GetItem(i);
                if (TryPrepareOutgoingItem(in localEntry, out var entry))
                    _networkedItems.Add(entry);
            }
            
            equipment.SetItems(ref _networkedItems);
        });
    }
    
    private bool TryResolveIncomingItem(
        in InventoryEntry entry,
        out LocalInventoryEntry localEntry)
    {
        // Copied before the form lookup; if the lookup fails the whole entry is discarded.
        localEntry = new LocalInventoryEntry
        {
            Count = entry.Count,
            Worn = entry.Worn,
            Health = entry.Health,
            Charge = entry.Charge,
        };
        
        if (!TryResolveIncomingFormId(entry.FormId, out var formId, "an inventory item"))
            return false;
        
        localEntry.FormId = formId;
        // A missing or unresolvable poison becomes 0 while the item itself is kept.
        localEntry.Poison = entry.Poison.Equals(default) ||
            !TryResolveIncomingFormId(entry.Poison, out var poison, "the applied poison")
                ? 0
                : poison;
        return true;
    }
    
    private bool TryPrepareOutgoingItem(
        in LocalInventoryEntry localEntry,
        out InventoryEntry entry)
    {
        entry = new InventoryEntry
        {
            Count = localEntry.Count,
            Worn = localEntry.Worn,
            Health = localEntry.Health,
            Charge = localEntry.Charge,
        };
        
        // Entries with form ID 0 are never sent.
        if (localEntry.FormId == 0)
            return false;
        
        if (!TryPrepareOutgoingFormId(localEntry.FormId, out var formId, "an inventory item"))
            return false;
        
        entry.FormId = formId;
        // An unresolvable poison is sent as default; the item still goes out.
        entry.Poison = localEntry.Poison == 0 ||
            !TryPrepareOutgoingFormId(localEntry.Poison, out var poison, "the applied poison")
                ? default
                : poison;
        return true;
    }
    
    private bool TryResolveIncomingFormId(
        NetworkFormId networkFormId,
        out uint localFormId,
        string what)
    {
        var lookup = _dynamicForms.TryGetLocalFormId(networkFormId, out localFormId);
        switch (lookup)
        {
            case DynamicFormLookupResult.Materialized:
                return true;
            case DynamicFormLookupResult.Materializing:
                // The item is dropped only for this pass; the lookup is tried again on the next
                // update.
                _logger.LogDebug("Dynamic form {NetworkFormId} is still being materialized here, dropping {What}", networkFormId, what);
                return false;
            case DynamicFormLookupResult.FormEntityNotFound:
                _logger.LogError("No form entity {NetworkFormId} here, dropping {What}", networkFormId, what);
                return false;
            default:
                throw new ArgumentOutOfRangeException(nameof(lookup), lookup, "Unhandled dynamic form lookup result");
        }
    }
    
    private bool TryPrepareOutgoingFormId(
        uint localFormId,
        out NetworkFormId networkFormId,
        string what)
    {
        if (!_dynamicForms.TryGetFormNetId(localFormId, out networkFormId))
        {
            // Logged on every update for as long as the form has no network ID.
            _logger.LogError("Dynamic form {FormId:X8} has no form entity yet, dropping {What}", localFormId, what);
            return false;
        }
        
        return true;
    }
}
