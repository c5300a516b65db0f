/*
 * Runs the native query over entities with metadata and a world state component, guarded by the
 * event bus's gameplay-level flag so the base group update is skipped while no gameplay level is
 * active.
 */
using Friflo.Engine.ECS;
using Friflo.Engine.ECS.Systems;
using Microsoft.Extensions.Logging;
using OblivionMpCSharpMod.Interop.Systems;
using BraviLor.Relay.Common.Oblivion.ECS.Components;
using BraviLor.Api.Multiplayer.ECS.Components;

namespace OblivionMpCSharpMod.ECS.Systems;

internal class WorldStateSyncSystem : NativeQuerySystem<MetadataComponent, WorldStateComponent>
{
    private readonly OblivionMpEventBus _eventBus;

    public WorldStateSyncSystem(OblivionMpEventBus eventBus, ILogger logger) : base(logger)
    {
        _eventBus = eventBus;
    }

    protected override void OnUpdateGroup()
    {
        if (!_eventBus.IsGameplayLevel) return;
        base.OnUpdateGroup();
    }
}
