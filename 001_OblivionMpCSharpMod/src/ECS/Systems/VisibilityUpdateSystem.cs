/*
 * Runs the native query over entities with a local ref id and a local visibility component, and
 * skips the group update whenever the event bus reports no gameplay level.
 */
using Microsoft.Extensions.Logging;
using OblivionMpCSharpMod.Interop.Systems;
using OblivionMpCSharpMod.ECS.Components;

namespace OblivionMpCSharpMod.ECS.Systems;

internal class VisibilityUpdateSystem : NativeQuerySystem<LocalRefIdComponent, LocalVisibilityComponent>
{
    private readonly OblivionMpEventBus _eventBus;

    public VisibilityUpdateSystem(OblivionMpEventBus eventBus, ILogger logger) : base(logger)
    {
        _eventBus = eventBus;
    }

    protected override void OnUpdateGroup()
    {
        if (!_eventBus.IsGameplayLevel) return;
        base.OnUpdateGroup();
    }
}
