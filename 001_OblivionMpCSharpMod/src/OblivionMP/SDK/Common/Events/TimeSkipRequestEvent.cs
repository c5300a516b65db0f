namespace OblivionMP.SDK.Common.Events;

/// <summary>A player waited or slept a number of hours and asks for the time of the group to skip.</summary>
public struct TimeSkipRequestEvent
{
    public float Hours;
    public bool Sleeping;
}
