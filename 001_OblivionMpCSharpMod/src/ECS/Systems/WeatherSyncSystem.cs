/*
 * Gates the native query over entities that pair an area scope with weather on the event bus's
 * gameplay-level flag; outside a gameplay level the group update does nothing.
 */
using Microsoft.Extensions.Logging;
using OblivionMpCSharpMod.Interop.Systems;
using BraviLor.Relay.Common.Oblivion.ECS.Components;
using BraviLor.Api.Multiplayer.ECS.Components;

namespace OblivionMpCSharpMod.ECS.Systems;

internal class WeatherSyncSystem : NativeQuerySystem<AreaScopeComponent, WeatherComponent>
{
    private readonly OblivionMpEventBus _eventBus;

    public WeatherSyncSystem(OblivionMpEventBus eventBus, ILogger logger) : base(logger)
    {
        _eventBus = eventBus;
    }

    protected override void OnUpdateGroup()
    {
        if (!_eventBus.IsGameplayLevel) return;
        base.OnUpdateGroup();
    }
}
