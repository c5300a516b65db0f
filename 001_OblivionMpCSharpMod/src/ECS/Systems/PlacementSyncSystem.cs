/*
 * Syncs the transforms of entities that have a local ref id to the game through the native query,
 * only while a gameplay level is active.
 */
using Friflo.Engine.ECS;
using Microsoft.Extensions.Logging;
using OblivionMpCSharpMod.ECS.Components;
using OblivionMpCSharpMod.Interop;
using OblivionMpCSharpMod.Interop.Systems;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Components;

namespace OblivionMpCSharpMod.ECS.Systems;

internal class PlacementSyncSystem : NativeQuerySystem<MetadataComponent, LocalRefIdComponent, TransformComponent>
{
    private readonly OblivionMpEventBus _eventBus;

    public PlacementSyncSystem(
        OblivionMpEventBus eventBus,
        ILogger logger) : base(logger)
    {
        _eventBus = eventBus;
        // Entities that carry a local interpolation component for transforms are excluded from the
        // query. This system therefore never writes their placement.
        Filter.WithoutAllComponents(ComponentTypes.Get<LocalInterpolationComponent<TransformComponent>>());
    }

    protected override void OnUpdateGroup()
    {
        if (!_eventBus.IsGameplayLevel) return;
        base.OnUpdateGroup();
    }
}
