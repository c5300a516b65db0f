/*
 * Tracks the level transition phase and raises the begin and end events only when the phase
 * changes, so a repeated notification for the same phase is swallowed. Each Try method returns
 * false when the phase already matches, otherwise sets it, fires its event and returns true.
 */
using BraviLor.Api.Idents;
using BraviLor.Native.Container;

namespace OblivionMpCSharpMod;

internal class OblivionMpEventBus
{
    public event Action<AreaId>? OnBeginPlayGameplayLevel;
    
    public event Action? OnEndPlayGameplayLevel;

    private enum LevelTransitionPhase
    {
        None,
        Loading,
        Playing,
        Ending
    }

    public bool IsGameplayLevel { get; private set; } 
    private LevelTransitionPhase _phase = LevelTransitionPhase.None;

    public bool TryInvokeBeginPlayGameplayLevel(NativeString256 areaIdStr)
    {
        if (_phase == LevelTransitionPhase.Playing)
            return false;

        _phase = LevelTransitionPhase.Playing;
        IsGameplayLevel = true;

        var areaId = new AreaId(areaIdStr);
        OnBeginPlayGameplayLevel?.Invoke(areaId);
        return true;
    }

    public bool TryInvokeEndPlayGameplayLevel()
    {
        if (_phase == LevelTransitionPhase.Ending)
            return false;

        _phase = LevelTransitionPhase.Ending;
        OnEndPlayGameplayLevel?.Invoke();
        // Cleared only after the handlers run, so they still see IsGameplayLevel as true.
        IsGameplayLevel = false;
        return true;
    }

    /// <summary>
    /// Sets the phase directly and raises no event, so subscribers are not told to join again.
    /// </summary>
    public void RestoreGameplayLevelAfterReload()
    {
        _phase = LevelTransitionPhase.Playing;
        IsGameplayLevel = true;
    }
}
