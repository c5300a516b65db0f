// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using BraviLor.Api.ECS.Worlds;
using BraviLor.SDK.Entities;
using Friflo.Engine.ECS;

namespace BraviLor.Api.ECS.Managers;

/// <summary>
/// Deletes entities from the world so that nothing they hold outside it is left behind: every
/// registered <see cref="IEntityDeleteImpl"/> and the SDK's delete observers see the entity while
/// its components are still there, and only then is it removed.
/// </summary>
public class EntityDeleteManager(IEnumerable<IEntityDeleteImpl> deleteImpls, Store world)
{
    private readonly IEntityDeleteImpl[] _deleteImpls = [.. deleteImpls];

    public void Delete(Entity entity)
    {
        if (entity.IsNull)
            return;

        foreach (var deleteImpl in _deleteImpls)
            deleteImpl.Delete(entity);
        DeleteHandlerRegistry.Raise(new EntityHandle(entity));

        var commands = world.GetCommandBuffer();
        commands.DeleteEntity(entity.Id);
        commands.Playback();
    }
}
