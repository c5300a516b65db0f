/*
 * Runs the base native query system over entities with metadata, a local ref ID and flora
 * components, but only while a gameplay level is active. It adds no per-entity logic of its own.
 */
using Microsoft.Extensions.Logging;
using OblivionMpCSharpMod.ECS.Components;
using OblivionMpCSharpMod.Interop.Systems;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Components;

namespace OblivionMpCSharpMod.ECS.Systems;

/// <summary>
/// Keeps flora in sync.
/// </summary>
internal class FloraSyncSystem(OblivionMpEventBus eventBus, ILogger logger)
    : NativeQuerySystem<MetadataComponent, LocalRefIdComponent, FloraComponent>(logger)
{
    protected override void OnUpdateGroup()
    {
        if (!eventBus.IsGameplayLevel)
            return;
        
        base.OnUpdateGroup();
    }
}
