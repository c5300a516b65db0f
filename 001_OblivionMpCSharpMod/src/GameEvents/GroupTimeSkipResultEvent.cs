/*
 * Mirrors the request's three floats, hour, days passed and time scale, but is marked to propagate
 * to the game only, so the same layout carries the outcome back.
 */
using System.ComponentModel;
using BraviLor.Api.Interop.Registry;
using BraviLor.Api.Mapping.Tags;

namespace OblivionMpCSharpMod.GameEvents;

/// <summary>
/// Result of a time skip, applied to the game.
/// </summary>
[EditorBrowsable(EditorBrowsableState.Never)]
#pragma warning disable CS1591 // Missing XML comment
[InteropType]
public partial struct GroupTimeSkipResultEvent(
    float gameHour,
    float gameDaysPassed,
    float timeScale) : IAlwaysPropagatesToGameOnly, IInteropType
{
    /// <summary>
    /// Set from the constructor in declaration order; no range is checked here.
    /// </summary>
    public float GameHour = gameHour;
    public float GameDaysPassed = gameDaysPassed;
    public float TimeScale = timeScale;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public static int Id;
    int IInteropType.GetClassId() => Id;
}
#pragma warning restore CS1591 // Missing XML comment
