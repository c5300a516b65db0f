using Friflo.Engine.ECS;
using Microsoft.Extensions.Logging;
using OblivionMpCSharpMod.ECS.Components;
using OblivionMpCSharpMod.ECS.Values;
using OblivionMpCSharpMod.GameEvents;
using OblivionMpCSharpMod.Interop.Systems;
using OblivionMpCSharpMod.Logging;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Values;

namespace OblivionMpCSharpMod.ECS.Systems;

/// <summary>
///     Mirrors <see cref="FloraComponent" /> between entities carrying a <see cref="LocalRefIdComponent" /> and the
///     game's harvestable references. Runs only during gameplay.
/// </summary>
internal class FloraSyncSystem(
    OblivionMpEventBus eventBus,
    ILogger logger)
    : NativeQuerySystem<MetadataComponent, LocalRefIdComponent, FloraComponent>(logger)
{
    /// <summary>
    /// Skipping the whole group outside gameplay keeps the base query from touching game references
    /// that are not loaded, such as on menus or loading screens.
    /// </summary>
    protected override void OnUpdateGroup()
    {
        if (!eventBus.IsGameplayLevel)
        {
            return;
        }

        // The base update does the actual mirroring; this override only adds the gameplay gate.
        base.OnUpdateGroup();
    }
}
