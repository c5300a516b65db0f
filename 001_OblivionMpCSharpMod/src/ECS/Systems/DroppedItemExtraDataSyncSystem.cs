/*
 * Resolves the networked poison on each dropped item's extra data into a local form ID and writes
 * it into the local extra data component. It does this for every matching entity on each update,
 * before the base native query system's own update runs. Nothing runs outside a gameplay level. A
 * missing or unresolvable poison leaves the local value at 0.
 */
using Friflo.Engine.ECS;
using Microsoft.Extensions.Logging;
using OblivionMpCSharpMod.ECS.Components;
using OblivionMpCSharpMod.ECS.Registry;
using OblivionMpCSharpMod.Interop.Systems;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Values;

namespace OblivionMpCSharpMod.ECS.Systems;

/// <summary>
/// Passes a dropped item's extra data and stack count to the game during gameplay levels, with the
/// networked poison's form ID swapped for the local form ID.
/// </summary>
internal class DroppedItemExtraDataSyncSystem : NativeQuerySystem<
    MetadataComponent,
    LocalRefIdComponent,
    DroppedItemExtraDataComponent,
    LocalDroppedItemExtraDataComponent,
    StackCountComponent>
{
    private readonly OblivionMpEventBus _eventBus;
    private readonly DynamicFormRegistry _dynamicForms;
    private readonly ILogger _logger;

    public DroppedItemExtraDataSyncSystem(OblivionMpEventBus eventBus, DynamicFormRegistry dynamicForms, ILogger logger)
        : base(logger)
    {
        _eventBus = eventBus;
        _dynamicForms = dynamicForms;
        _logger = logger;
    }

    /// <summary>
    /// Skipping the base group update outside gameplay levels means neither the poison resolution
    /// nor the base update runs during menus or loading.
    /// </summary>
    protected override void OnUpdateGroup()
    {
        if (!_eventBus.IsGameplayLevel)
            return;
        
        base.OnUpdateGroup();
    }

    protected override void OnUpdate()
    {
        Query.ForEachEntity((
            ref MetadataComponent _,
            ref LocalRefIdComponent _,
            ref DroppedItemExtraDataComponent extraData,
            ref LocalDroppedItemExtraDataComponent local,
            ref StackCountComponent _,
            Entity _) =>
        {
            // The value is rewritten on every update rather than once. A poison that is still
            // materializing resolves to 0 now and picks up its real local ID on a later frame.
            local.Poison = ResolvePoison(extraData.Poison);
        });

        // The local component is filled first, so the base update sees this frame's resolved
        // poison.
        base.OnUpdate();
    }
    
    private uint ResolvePoison(NetworkFormId networkFormId)
    {
        // A default network form ID means the item carries no poison, so it maps straight to 0
        // without a registry lookup.
        if (networkFormId.Equals(default))
            return 0;

        var lookup = _dynamicForms.TryGetLocalFormId(networkFormId, out var localFormId);
        switch (lookup)
        {
            case DynamicFormLookupResult.Materialized:
                return localFormId;
            case DynamicFormLookupResult.Materializing:
                _logger.LogDebug("Dynamic form {NetworkFormId} is still being materialized here, the dropped item stays unpoisoned for now",
                    networkFormId);
                return 0;
            case DynamicFormLookupResult.FormEntityNotFound:
                _logger.LogError("No form entity {NetworkFormId} here, the dropped item loses its poison", networkFormId);
                return 0;
            default:
                // Any lookup result other than the three handled ones throws, so a new enum value
                // cannot silently become an unpoisoned item.
                throw new ArgumentOutOfRangeException(nameof(lookup), lookup, "Unhandled dynamic form lookup result");
        }
    }
}
