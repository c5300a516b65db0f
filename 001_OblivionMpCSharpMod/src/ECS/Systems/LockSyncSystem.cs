/*
 * Runs the native-backed query over entities that have metadata, a local ref id and a lock
 * component. This happens only while a gameplay level is active; outside one, the whole update
 * group is skipped.
 */
using Friflo.Engine.ECS;
using Microsoft.Extensions.Logging;
using OblivionMpCSharpMod.ECS.Components;
using OblivionMpCSharpMod.Interop;
using OblivionMpCSharpMod.Interop.Systems;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Components;

namespace OblivionMpCSharpMod.ECS.Systems;

internal class LockSyncSystem(OblivionMpEventBus eventBus, ILogger logger) : NativeQuerySystem<MetadataComponent, LocalRefIdComponent, LockComponent>(logger)
{
    private OblivionMpEventBus _eventBus = eventBus;

    protected override void OnUpdateGroup()
    {
        if (!_eventBus.IsGameplayLevel) return;
        base.OnUpdateGroup();
    }
}
