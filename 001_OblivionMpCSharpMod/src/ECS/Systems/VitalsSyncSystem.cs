/*
 * Runs the native query over entities with metadata, a MappingComponent<nint> and vitals. It
 * returns before the base update when the event bus reports no gameplay level, so nothing is
 * processed outside gameplay.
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

internal class VitalsSyncSystem(OblivionMpEventBus eventBus, ILogger logger) 
    : NativeQuerySystem<MetadataComponent, MappingComponent<nint>, VitalsComponent>(logger)
{
    private readonly OblivionMpEventBus _eventBus = eventBus;

    protected override void OnUpdateGroup()
    {
        if (!_eventBus.IsGameplayLevel) return;
        base.OnUpdateGroup();
    }
}
