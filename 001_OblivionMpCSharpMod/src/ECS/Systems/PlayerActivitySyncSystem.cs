/*
 * Syncs player activity components through the native query during gameplay. Unlike the systems
 * keyed on ref ids, it matches entities by a mapping component that holds a native pointer.
 */
using Friflo.Engine.ECS;
using Microsoft.Extensions.Logging;
using OblivionMpCSharpMod.ECS.Components;
using OblivionMpCSharpMod.Interop;
using OblivionMpCSharpMod.Interop.Systems;
using BraviLor.Api.ECS.Components;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Components;

namespace OblivionMpCSharpMod.ECS.Systems;

internal class PlayerActivitySyncSystem : NativeQuerySystem<MetadataComponent, MappingComponent<nint>, PlayerActivityComponent>
{
    private OblivionMpEventBus _eventBus;
    
    public PlayerActivitySyncSystem(
        OblivionMpEventBus eventBus,
        ILogger logger) : base(logger)
    {
        _eventBus = eventBus;
    }
    
    protected override void OnUpdateGroup()
    {
        if (!_eventBus.IsGameplayLevel) return;
        base.OnUpdateGroup();
    }
}
