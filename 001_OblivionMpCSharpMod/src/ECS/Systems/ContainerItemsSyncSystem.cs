/*
 * Only during gameplay levels, each entity with metadata, a local ref id and a local item list has
 * that list rebuilt from its synced ContainerItemsComponent, and the base update runs once all
 * entities are done. Items whose form is not materialized here are dropped, and poisons that are
 * not materialized are cleared while the item stays.
 */
using BraviLor.Api.Multiplayer.ECS.Components;
using Friflo.Engine.ECS;
using OblivionMpCSharpMod.ECS.Components;
using OblivionMpCSharpMod.ECS.Registry;
using OblivionMpCSharpMod.ECS.Values;
using OblivionMpCSharpMod.Interop.Systems;
using BraviLor.Relay.Common.Oblivion.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Values;
using BraviLor.Native;
using BraviLor.Native.Container;
using Microsoft.Extensions.Logging;

namespace OblivionMpCSharpMod.ECS.Systems;

/// <summary>
/// Rebuilds each container's local item list from the synced items, with form and poison ids
/// translated to local ones, before the native pass.
/// </summary>
internal class ContainerItemsSyncSystem : NativeQuerySystem<MetadataComponent,
    LocalRefIdComponent,
    LocalContainerItemsComponent> {
    private readonly OblivionMpEventBus _eventBus;
    private readonly DynamicFormRegistry _dynamicFormRegistry;
    private readonly ILogger _logger;

    /// <summary>
    /// One native list from GameMemory.Instance, shared by all entities and cleared before each one
    /// is filled.
    /// </summary>
    private NativeList<LocalInventoryEntry> _localItems;

    public ContainerItemsSyncSystem(OblivionMpEventBus eventBus, DynamicFormRegistry dynamicFormRegistry, ILogger logger)
        : base(logger) {
        _eventBus = eventBus;
        _dynamicFormRegistry = dynamicFormRegistry;
        _logger = logger;
        _localItems = new NativeList<LocalInventoryEntry>(GameMemory.Instance);
    }

    protected override void OnUpdateGroup() {
        if (_eventBus.IsGameplayLevel)
            base.OnUpdateGroup();
    }

    protected override void OnUpdate() {
        Query.ForEachEntity((
            ref MetadataComponent _,
            ref LocalRefIdComponent _,
            ref LocalContainerItemsComponent local,
            Entity entity) => {
            // ContainerItemsComponent is not part of the query, so each queried entity must also
            // carry it.
            ref var items = ref entity.GetComponent<ContainerItemsComponent>();
            _localItems.Clear();
            for (var i = 0; i < items.ItemsCount; i++) {
                var entry = items.GetItems(i);
                if (TryResolveItem(in entry, out var localEntry))
                    _localItems.Add(localEntry);
            }

            // Holds only the resolved items, so the local count can be smaller than ItemsCount.
            local.SetItems(_localItems);
        });

        // Runs after every list has been rebuilt, so the native pass sees this update's items.
        base.OnUpdate();
    }

    /// <summary>
    /// Translates the item to the local form id. A form that is still materializing here can not be
    /// held in the container, so the item is left out.
    /// </summary>
    private bool TryResolveItem(in InventoryEntry entry, out LocalInventoryEntry localEntry) {
        // Count, worn state, health and charge are copied whatever the lookup gives; only the form
        // ids depend on it.
        localEntry = new LocalInventoryEntry {
            Count = entry.Count,
            Worn = entry.Worn,
            Health = entry.Health,
            Charge = entry.Charge
        };
        var lookup = _dynamicFormRegistry.TryGetLocalFormId(entry.FormId, out var localFormId);
        switch (lookup) {
            case DynamicFormLookupResult.Materialized:
                localEntry.FormId = localFormId;
                // A poison not here (yet) is left off; the item itself is kept.
                localEntry.Poison = !entry.Poison.Equals(default) &&
                    _dynamicFormRegistry.TryGetLocalFormId(entry.Poison, out var poison) == DynamicFormLookupResult.Materialized
                        ? poison
                        : 0;
                return true;
            case DynamicFormLookupResult.Materializing:
                _logger.LogDebug("Dynamic form {NetworkFormId} is still being materialized here, dropping a container item", entry.FormId);
                return false;
            case DynamicFormLookupResult.FormEntityNotFound:
                _logger.LogError("No form entity {NetworkFormId} here, dropping a container item", entry.FormId);
                return false;
            default:
                throw new ArgumentOutOfRangeException(nameof(lookup), lookup, "Unhandled dynamic form lookup result");
        }
    }
}
