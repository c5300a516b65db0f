using System;
using BraviLor.Api.ECS.Components;
using BraviLor.Api.ECS.Worlds;
using Friflo.Engine.ECS;

namespace OblivionMpCSharpMod.State;

partial class OblivionMpPawnState
{
    readonly Store _world;
    readonly ComponentIndex<MappingComponent<IntPtr>, IntPtr> _entitiesByPawn;

    public OblivionMpPawnState(Store world)
    {
        _world = world;
        // Indexing MappingComponent values maps a game-object pointer back to its entity without
        // scanning the world.
        _entitiesByPawn = world.ComponentIndex<MappingComponent<IntPtr>, IntPtr>();
    }

    /// <summary>
    /// The entity mapped to the game object, or null when none is. A game object is mapped to one
    /// entity at a time, so the first found is the one.
    /// </summary>
    public Entity? GetEntityByPawn(IntPtr pawn)
    {
        var entities = _entitiesByPawn[pawn];
        return entities.Count > 0 ? entities[0] : null;
    }
}
