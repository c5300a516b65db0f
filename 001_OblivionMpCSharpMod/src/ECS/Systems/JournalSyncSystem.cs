/*
 * Runs the base native query system over entities with metadata and journal components, but only
 * during a gameplay level. It adds no behaviour of its own.
 */
using Microsoft.Extensions.Logging;
using OblivionMpCSharpMod.Interop.Systems;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Components;

namespace OblivionMpCSharpMod.ECS.Systems;

/// <summary>
/// Keeps the journal in sync.
/// </summary>
internal class JournalSyncSystem(OblivionMpEventBus eventBus, ILogger logger)
    : NativeQuerySystem<MetadataComponent, JournalComponent>(logger)
{
    protected override void OnUpdateGroup()
    {
        if (!eventBus.IsGameplayLevel)
            return;
        
        base.OnUpdateGroup();
    }
}
