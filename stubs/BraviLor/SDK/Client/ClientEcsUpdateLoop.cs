// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using BraviLor.Api.ECS.Worlds;
using BraviLor.Api.Multiplayer.ECS.Systems;
using Friflo.Engine.ECS.Systems;

namespace BraviLor.SDK.Client;

/// <summary>
/// Drives the world, one tick per frame of the game, while it runs: first what came in is applied
/// (<see cref="ReceiveSystem"/>), then the world's systems update.
/// </summary>
public class ClientEcsUpdateLoop(Store world, ReceiveSystem receiveSystem)
{
    public Store World => world;

    public bool IsRunning { get; private set; }

    public void Start() => IsRunning = true;

    public void Stop() => IsRunning = false;

    public void Tick(float deltaTime)
    {
        var tick = new UpdateTick(deltaTime);
        receiveSystem.Update(tick);
        world.SystemRoot.Update(tick);
    }
}
