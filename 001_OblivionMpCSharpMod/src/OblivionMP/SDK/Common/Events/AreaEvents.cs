using BraviLor.Relay.Common.Oblivion;
using BraviLor.SDK.Archetypes.Core;

namespace OblivionMP.SDK.Common.Events;

/// <summary>A game asks for the weather of its area to change, blending over the ratio given.</summary>
public struct WeatherChangeEvent
{
    public Area Area;
    public FormId WeatherFormId;
    public float TransitionRatio;
}

/// <summary>A game asks for the clock of its area to be set.</summary>
public struct TimeChangeEvent
{
    public Area Area;
    public float GameDaysPassed;
    public float GameHour;
    public float TimeScale;
}
