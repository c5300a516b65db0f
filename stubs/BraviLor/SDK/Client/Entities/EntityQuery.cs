// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using BraviLor.Api.ECS.Worlds;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.SDK.Archetypes;
using BraviLor.SDK.Archetypes.Core;
using BraviLor.SDK.Entities;
using Friflo.Engine.ECS;

namespace BraviLor.SDK.Client.Entities;

/// <summary>Every entity of shape T; it holds no entities, a query made from it reads the world when enumerated.</summary>
public readonly struct EntityQuery<T>(Store world) where T : struct, IArchetypeQueryable
{
    /// <summary>Every entity whose components match the shape's.</summary>
    public IEnumerator<T> GetEnumerator()
    {
        var components = default(T).Components;
        foreach (var entity in world.Query().Entities)
        {
            if (components.IsMatchedBy(entity))
                yield return Entities.Shape<T>(entity);
        }
    }

    /// <summary>Only the entities in the area's scope.</summary>
    public ScopedQuery<T> InScope(Area area) => new(world, EntityHandle.Of(in area).Entity);
}

/// <summary>The entities of shape T in one scope; the default query yields nothing.</summary>
public readonly struct ScopedQuery<T>(Store? world, Entity scope) where T : struct, IArchetypeQueryable
{
    public IEnumerator<T> GetEnumerator()
    {
        if (world is null)
            yield break;
        var components = default(T).Components;
        foreach (var entity in world.Query().Entities)
        {
            if (components.IsMatchedBy(entity)
                && entity.TryGetComponent<InScopeComponent>(out var inScope) && inScope.ScopeEntity == scope)
                yield return Entities.Shape<T>(entity);
        }
    }
}
