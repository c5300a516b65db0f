/*
 * Syncs the parent cell components of entities that have a local ref id through the native query.
 * It runs only during gameplay, and not while the local player's cell tracking reports a cell
 * change.
 */
using Friflo.Engine.ECS;
using Microsoft.Extensions.Logging;
using OblivionMpCSharpMod.ECS.Components;
using OblivionMpCSharpMod.Interop;
using OblivionMpCSharpMod.Interop.Systems;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Components;

namespace OblivionMpCSharpMod.ECS.Systems;

internal class ParentCellSyncSystem : NativeQuerySystem<MetadataComponent, LocalRefIdComponent, ParentCellComponent>
{
    private OblivionMpEventBus _eventBus;
    private LocalPlayerCellTrackingSystem _localPlayerCellTrackingSystem;
    
    public ParentCellSyncSystem(OblivionMpEventBus eventBus, ILogger logger, LocalPlayerCellTrackingSystem localPlayerCellTrackingSystem) : base(logger)
    {
        _eventBus = eventBus;
        _localPlayerCellTrackingSystem = localPlayerCellTrackingSystem;
    }
    
    protected override void OnUpdateGroup()
    {
        if (!_eventBus.IsGameplayLevel) return;

        // While ChangingCells is true, the whole group is skipped for those updates. It runs again
        // on the first update after the flag clears.
        if (_localPlayerCellTrackingSystem.ChangingCells) return;
        
        base.OnUpdateGroup();
    }
}
