/*
 * Syncs sequence components of entities that have metadata and a local ref id through the native
 * query, only during a gameplay level.
 */
using Friflo.Engine.ECS;
using Microsoft.Extensions.Logging;
using OblivionMpCSharpMod.ECS.Components;
using OblivionMpCSharpMod.Interop;
using OblivionMpCSharpMod.Interop.Systems;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Components;

namespace OblivionMpCSharpMod.ECS.Systems;

internal class SequenceSyncSystem : NativeQuerySystem<MetadataComponent, LocalRefIdComponent, SequenceComponent>
{
    private OblivionMpEventBus _eventBus;
    
    public SequenceSyncSystem(OblivionMpEventBus eventBus, ILogger logger) : base(logger)
    {
        _eventBus = eventBus;
    }

    protected override void OnUpdateGroup()
    {
        if (!_eventBus.IsGameplayLevel) return;
        
        base.OnUpdateGroup();
    }
}
