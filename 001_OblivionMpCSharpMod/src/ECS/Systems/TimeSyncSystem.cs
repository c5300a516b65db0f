/*
 * Syncs time components of area-scoped entities through the native query, only during a gameplay
 * level. It keys on area scope rather than a local ref id.
 */
using Friflo.Engine.ECS;
using Microsoft.Extensions.Logging;
using OblivionMpCSharpMod.Interop;
using OblivionMpCSharpMod.Interop.Systems;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Components;

namespace OblivionMpCSharpMod.ECS.Systems;

internal class TimeSyncSystem : NativeQuerySystem<AreaScopeComponent, TimeComponent>
{
    private OblivionMpEventBus _eventBus;

    public TimeSyncSystem(OblivionMpEventBus eventBus, ILogger logger) : base(logger)
    {
        _eventBus = eventBus;
    }

    protected override void OnUpdateGroup()
    {
        if (!_eventBus.IsGameplayLevel) return;
        base.OnUpdateGroup();
    }
}
