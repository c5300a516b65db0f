// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
namespace BraviLor.Api.Multiplayer.ECS;

/// <summary>Where a game hooks into the correction of predicted networked values; the framework registers it.</summary>
public class PredictionDeltaHooks
{
}
