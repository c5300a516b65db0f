// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using Friflo.Engine.ECS;

namespace BraviLor.Api.Mapping.Data;

/// <summary>
/// Asks a component's data policy, for one entity, whether its data may flow a given way. Each check
/// fails when the entity lacks the component; a passed check hands out a helper for that way.
/// </summary>
public interface IComponentFieldMappingRegistry
{
    /// <summary>A mod may set fields of the entity's T through the API on this client.</summary>
    bool CanSetFromApi<T>(Entity entity, out ComponentFieldMappingRegistry.SetFromApiHelper<T> helper)
        where T : struct, IComponent;

    /// <summary>The entity's T may be written to the game.</summary>
    bool CanSyncToGame<T>(Entity entity, out ComponentFieldMappingRegistry.SyncToGameHelper<T> helper)
        where T : struct, IComponent;

    /// <summary>The game's value may be read into the entity's T.</summary>
    bool CanLoadFromGame<T>(Entity entity, out ComponentFieldMappingRegistry.LoadFromGameHelper<T> helper)
        where T : struct, IComponent;
}
