/*
 * Runs the native query over entities that carry metadata and a JournalComponent. It does so only
 * during a gameplay level; otherwise the whole group update is skipped.
 */
using Friflo.Engine.ECS;
using Microsoft.Extensions.Logging;
using OblivionMpCSharpMod.ECS.Components;
using OblivionMpCSharpMod.GameEvents;
using OblivionMpCSharpMod.Interop.Systems;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Components;

namespace OblivionMpCSharpMod.ECS.Systems;

internal class JournalSyncSystem(
    OblivionMpEventBus eventBus,
    ILogger logger)
    : NativeQuerySystem<MetadataComponent, JournalComponent>(logger)
{
    protected override void OnUpdateGroup()
    {
        if (!eventBus.IsGameplayLevel)
        {
            return;
        }

        base.OnUpdateGroup();
    }
}
