// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using Friflo.Engine.ECS;

namespace BraviLor.Api.ECS.Managers;

/// <summary>
/// Lets go of what an entity holds outside the world (game objects, native memory, ...) when it is
/// deleted. Called before the entity's components are gone, so they can still be read.
/// </summary>
public interface IEntityDeleteImpl
{
    void Delete(Entity entity);
}
