namespace BraviLor.Relay.Common.Oblivion.ECS.Values;

/// <summary>
/// How an actor sits or lies on what it docked onto, as the game tells it; 0 is standing.
/// </summary>
public enum SitSleepState : uint
{
    SittingOnFurnitureToEat = 1,
}
