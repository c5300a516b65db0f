// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using BraviLor.Api.ECS.Worlds;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.SDK.Archetypes;
using BraviLor.SDK.Archetypes.Core;
using BraviLor.SDK.Chunks;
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

    /// <summary>Every entity of the shape that carries the view's components, walked as chunk views of type TView.</summary>
    public ChunkQuery<TView>.Enumerator Chunks<TView>() where TView : IArchetypeChunkView<TView>, allows ref struct
    {
        var components = default(T).Components;
        var matching = new List<Entity>();
        foreach (var entity in world.Query().Entities)
        {
            if (components.IsMatchedBy(entity) && TView.Components.IsMatchedBy(entity))
                matching.Add(entity);
        }
        return new([.. matching]);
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

/// <summary>Every entity carrying both shapes, as the pair of views; read when enumerated.</summary>
public readonly struct EntityQuery<T1, T2>(Store world) where T1 : struct, IArchetypeQueryable where T2 : struct, IArchetypeQueryable
{
    public IEnumerator<(T1, T2)> GetEnumerator()
    {
        var first = default(T1).Components;
        var second = default(T2).Components;
        foreach (var entity in world.Query().Entities)
        {
            if (first.IsMatchedBy(entity) && second.IsMatchedBy(entity))
                yield return (Entities.Shape<T1>(entity), Entities.Shape<T2>(entity));
        }
    }
}
