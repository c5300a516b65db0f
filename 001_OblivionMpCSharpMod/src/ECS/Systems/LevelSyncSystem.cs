/*
 * Runs the base native query system over entities with metadata, a native-pointer mapping and
 * level components, and only while a gameplay level is active.
 */
using Microsoft.Extensions.Logging;
using OblivionMpCSharpMod.Interop.Systems;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Components;
using BraviLor.Api.ECS.Components;

namespace OblivionMpCSharpMod.ECS.Systems;

/// <summary>
/// Keeps the level in sync.
/// </summary>
internal class LevelSyncSystem(OblivionMpEventBus eventBus, ILogger logger)
    : NativeQuerySystem<MetadataComponent, MappingComponent<nint>, LevelComponent>(logger)
{
    protected override void OnUpdateGroup()
    {
        if (!eventBus.IsGameplayLevel)
            return;
        
        base.OnUpdateGroup();
    }
}
