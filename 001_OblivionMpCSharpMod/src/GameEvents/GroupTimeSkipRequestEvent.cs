/*
 * Carries a requested game clock as three floats, hour, days passed and time scale, marked to
 * propagate to the ECS only, the opposite direction of the result event.
 */
using System.ComponentModel;
using BraviLor.Api.Interop.Registry;
using BraviLor.Api.Mapping.Tags;

namespace OblivionMpCSharpMod.GameEvents;

/// <summary>
/// Player wants to skip time.
/// </summary>
[EditorBrowsable(EditorBrowsableState.Never)]
#pragma warning disable CS1591 // Missing XML comment
[InteropType]
public partial struct GroupTimeSkipRequestEvent(
    float gameHour,
    float gameDaysPassed,
    float timeScale) : IAlwaysPropagatesToEcsOnly, IInteropType
{
    /// <summary>
    /// All three are floats, so swapping hour and days passed at a call site compiles silently.
    /// </summary>
    public float GameHour = gameHour;
    public float GameDaysPassed = gameDaysPassed;
    public float TimeScale = timeScale;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public static int Id;
    int IInteropType.GetClassId() => Id;
}
#pragma warning restore CS1591 // Missing XML comment
