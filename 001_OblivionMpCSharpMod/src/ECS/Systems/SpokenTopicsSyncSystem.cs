/*
 * Syncs spoken topic components of entities with metadata through the native query, only during a
 * gameplay level. It needs no local ref id.
 */
using Friflo.Engine.ECS;
using Microsoft.Extensions.Logging;
using OblivionMpCSharpMod.Interop;
using OblivionMpCSharpMod.Interop.Systems;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Components;

namespace OblivionMpCSharpMod.ECS.Systems;

internal class SpokenTopicsSyncSystem : NativeQuerySystem<MetadataComponent, SpokenTopicsComponent>
{
    private OblivionMpEventBus _eventBus;

    public SpokenTopicsSyncSystem(OblivionMpEventBus eventBus, ILogger logger) : base(logger)
    {
        _eventBus = eventBus;
    }
    
    protected override void OnUpdateGroup()
    {
        if (!_eventBus.IsGameplayLevel) return;
        base.OnUpdateGroup();
    }
}
