/*
 * Runs the base native query system over entities with metadata, local ref ID and linked path
 * point components, only during a gameplay level, without any per-entity logic here.
 */
using Microsoft.Extensions.Logging;
using OblivionMpCSharpMod.ECS.Components;
using OblivionMpCSharpMod.Interop.Systems;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Components;

namespace OblivionMpCSharpMod.ECS.Systems;

/// <summary>
/// Keeps linked path points in sync.
/// </summary>
internal class LinkedPathPointsSyncSystem(OblivionMpEventBus eventBus, ILogger logger)
    : NativeQuerySystem<MetadataComponent, LocalRefIdComponent, LinkedPathPointsComponent>(logger)
{
    protected override void OnUpdateGroup()
    {
        if (!eventBus.IsGameplayLevel)
            return;
        
        base.OnUpdateGroup();
    }
}
