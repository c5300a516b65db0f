using Friflo.Engine.ECS;
using Microsoft.Extensions.Logging;
using OblivionMpCSharpMod.ECS.Components;
using OblivionMpCSharpMod.GameEvents;
using OblivionMpCSharpMod.Interop.Systems;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Components;

namespace OblivionMpCSharpMod.ECS.Systems;

/// <summary>
///     Mirrors <see cref="LinkedPathPointsComponent" /> between entities carrying a <see cref="LocalRefIdComponent" /> and
///     the game's matching references. Runs only during gameplay.
/// </summary>
internal class LinkedPathPointsSyncSystem(
    OblivionMpEventBus eventBus,
    ILogger logger)
    : NativeQuerySystem<MetadataComponent, LocalRefIdComponent, LinkedPathPointsComponent>(logger)
{
    /// <summary>
    /// The gate keeps the base query away from game references outside gameplay. The mirroring
    /// itself is in the base class.
    /// </summary>
    protected override void OnUpdateGroup()
    {
        if (!eventBus.IsGameplayLevel)
        {
            return;
        }

        base.OnUpdateGroup();
    }
}
