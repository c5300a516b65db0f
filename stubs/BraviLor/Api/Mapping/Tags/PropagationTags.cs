// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
namespace BraviLor.Api.Mapping.Tags;

/// <summary>An event that is applied where the entity it concerns is owned.</summary>
public interface IOwnershipBased
{
}

/// <summary>An event that always reaches both the ECS world and the game.</summary>
public interface IAlwaysPropagates
{
}

/// <summary>An event that always reaches the ECS world and never the game.</summary>
public interface IAlwaysPropagatesToEcsOnly
{
}

/// <summary>An event that always reaches the game and never the ECS world.</summary>
public interface IAlwaysPropagatesToGameOnly
{
}
