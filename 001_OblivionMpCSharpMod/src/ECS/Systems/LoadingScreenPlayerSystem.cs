/*
 * Holds the player state, HUD control and logger used to show the local player on the loading
 * screen. It also holds a shown name and level, which start as an empty string and 0.
 */
using Friflo.Engine.ECS.Systems;
using Microsoft.Extensions.Logging;
using OblivionMpCSharpMod.State;

namespace OblivionMpCSharpMod.ECS.Systems;

/// <summary>
/// Shows the local player on the loading screen.
/// </summary>
internal partial class LoadingScreenPlayerSystem : BaseSystem
{
    private readonly OblivionMpPlayerState _playerState;
    private readonly ILogger _logger;
    
    private string _shownName;
    private int _shownLevel;

    public LoadingScreenPlayerSystem(OblivionMpPlayerState playerState, NativeHudControl hud, ILogger logger)
    {
        _playerState = playerState;
        _hud = hud;
        _logger = logger;
        // Starting with an empty string rather than null lets comparisons against the name avoid a
        // null check.
        _shownName = string.Empty;
    }
}
