// Part of a stand-in for the Friflo.Engine.ECS library, written from the project's callers.
namespace Friflo.Engine.ECS.Systems;

/// <summary>What one update of the system tree is given.</summary>
public readonly struct UpdateTick
{
    public UpdateTick(float deltaTime) => DeltaTime = deltaTime;

    /// <summary>Seconds since the previous update.</summary>
    public float DeltaTime { get; }
}
