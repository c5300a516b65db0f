// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using BraviLor.Api.Async;
using Friflo.Engine.ECS.Systems;
using Microsoft.Extensions.Logging;

namespace BraviLor.Api.Multiplayer.ECS.Systems;

/// <summary>
/// The step of the world's update where what came in is applied. Work handed to its
/// <see cref="Scheduler"/> runs here, on the world's thread, once per update.
/// </summary>
public class ReceiveSystem(ILogger logger) : BaseSystem
{
    public Scheduler Scheduler { get; } = new(logger);

    protected override void OnUpdateGroup() => Scheduler.RunPending();
}
