// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using BraviLor.SDK.Client.Entities;
using BraviLor.SDK.Entities;
using BraviLor.SDK.Services;
using DryIoc;
using Friflo.Engine.ECS;
using Friflo.Engine.ECS.Systems;
using Microsoft.Extensions.Logging;

namespace BraviLor.SDK.Client.Systems;

/// <summary>
/// The point of the frame where mod code meets the world. Entities appear through several paths
/// (the relay, the game, mods), so the gate raises the SDK's create observers once per frame for
/// every entity new since the last frame, before the mods' updates run; a failing observer is
/// logged and the others still run.
/// </summary>
public class ModSystemGate : QuerySystem
{
    private readonly ILogger _logger;
    private HashSet<Entity> _known = [];

    /// <summary><paramref name="entities"/> is the view the observers query; taking it makes it exist before the first frame.</summary>
    public ModSystemGate(IEntities entities, ILogger logger)
    {
        _logger = logger;
    }

    protected override void OnUpdate()
    {
        var current = new HashSet<Entity>();
        foreach (var entity in Query.Entities)
        {
            current.Add(entity);
            if (_known.Contains(entity))
                continue;
            try
            {
                CreateHandlerRegistry.Raise(new EntityHandle(entity));
            }
            catch (Exception e)
            {
                _logger.LogError(e, "A create observer failed for entity {Entity}", entity);
            }
        }
        _known = current;
    }
}

/// <summary>
/// Updates the mods' updating services each frame (<see cref="ServiceRegistry"/>). A failing service
/// is logged and the others are still updated, so one mod cannot stop the frame.
/// </summary>
public class ModSystemUpdates(IResolver resolver) : BaseSystem
{
    private readonly ILogger _logger = resolver.Resolve<ILogger>();

    protected override void OnUpdateGroup() => ServiceRegistry.UpdateAll(new UpdateTime(Tick.DeltaTime), _logger);
}
