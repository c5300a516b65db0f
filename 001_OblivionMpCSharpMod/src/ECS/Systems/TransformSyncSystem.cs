/*
 * Runs the native query over entities that have metadata, a MappingComponent<nint>, transform
 * interpolation state and a transform, but only while the event bus reports a gameplay level;
 * otherwise the whole group update is skipped.
 */
using Friflo.Engine.ECS;
using Friflo.Engine.ECS.Systems;
using Microsoft.Extensions.Logging;
using OblivionMpCSharpMod.Interop.Systems;
using OblivionMpCSharpMod.ECS.Components;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Api.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Components;

namespace OblivionMpCSharpMod.ECS.Systems;

internal class TransformSyncSystem(OblivionMpEventBus eventBus, ILogger logger) 
    : NativeQuerySystem<MetadataComponent, MappingComponent<nint>, LocalInterpolationComponent<TransformComponent>, TransformComponent>(logger)
{
    private readonly OblivionMpEventBus _eventBus = eventBus;

    protected override void OnUpdateGroup()
    {
        if (!_eventBus.IsGameplayLevel) return;
        base.OnUpdateGroup();
    }
}
