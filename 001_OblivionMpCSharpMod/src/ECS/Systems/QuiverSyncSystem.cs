/*
 * Syncs quiver components during gameplay through the native query. It matches entities by a
 * mapping component holding a native pointer rather than by a local ref id.
 */
using Friflo.Engine.ECS;
using Microsoft.Extensions.Logging;
using OblivionMpCSharpMod.Interop;
using OblivionMpCSharpMod.Interop.Systems;
using BraviLor.Api.ECS.Components;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Components;

namespace OblivionMpCSharpMod.ECS.Systems;

internal class QuiverSyncSystem : NativeQuerySystem<MetadataComponent, MappingComponent<nint>, QuiverComponent>
{
    private OblivionMpEventBus _eventBus;
    
    public QuiverSyncSystem(OblivionMpEventBus eventBus, ILogger logger) : base(logger)
    {
        _eventBus = eventBus;
    }

    protected override void OnUpdateGroup()
    {
        if (!_eventBus.IsGameplayLevel) return;
        base.OnUpdateGroup();
    }
}
