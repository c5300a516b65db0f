// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
namespace BraviLor.SDK.Services;

/// <summary>What one update of the updating services is given.</summary>
public readonly struct UpdateTime(float deltaTime)
{
    /// <summary>Seconds since the previous update.</summary>
    public float DeltaTime { get; } = deltaTime;
}
