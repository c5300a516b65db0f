// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using BraviLor.Api.Async;
using Friflo.Engine.ECS;
using Friflo.Engine.ECS.Systems;
using Microsoft.Extensions.Logging;

namespace BraviLor.Api.Multiplayer.ECS.Systems;

/// <summary>
/// The step of the world's update where what came in is applied: first the relay connection is
/// served (<see cref="Receiving"/>), then the work handed to its <see cref="Scheduler"/> runs, on
/// the world's thread, once per update.
/// </summary>
public class ReceiveSystem(ILogger logger) : BaseSystem
{
    public Scheduler Scheduler { get; } = new(logger);

    /// <summary>The relay client sends this frame's changes and takes in what arrived.</summary>
    internal event Action? Receiving;

    /// <summary>A message from the relay changed the owner of a networked entity.</summary>
    internal event Action<Entity>? OwnershipChanged;

    internal void RaiseOwnershipChanged(Entity entity) => OwnershipChanged?.Invoke(entity);

    protected override void OnUpdateGroup()
    {
        Receiving?.Invoke();
        Scheduler.RunPending();
    }
}
