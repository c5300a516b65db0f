// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using System.Diagnostics.CodeAnalysis;
using BraviLor.Api.ECS.Components;
using BraviLor.Api.ECS.Worlds;
using Friflo.Engine.ECS;

namespace BraviLor.Api.Mapping;

/// <summary>Looks the game object up among the world's <see cref="MappingComponent{T}"/>s.</summary>
public class MappedEntityManager<T>(Store world) : IMappedEntityManager<T> where T : unmanaged
{
    public bool IsMapped(T gameObject, [NotNullWhen(true)] out Entity? entity)
    {
        entity = null;
        if (EqualityComparer<T>.Default.Equals(gameObject, default))
            return false;

        Entity found = default;
        world.Query<MappingComponent<T>>().ForEachEntity((ref MappingComponent<T> mapping, Entity candidate) =>
        {
            if (found.IsNull && EqualityComparer<T>.Default.Equals(mapping.GameObject, gameObject))
                found = candidate;
        });

        if (found.IsNull)
            return false;
        entity = found;
        return true;
    }
}
