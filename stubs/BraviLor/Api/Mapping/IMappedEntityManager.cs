// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using System.Diagnostics.CodeAnalysis;
using Friflo.Engine.ECS;

namespace BraviLor.Api.Mapping;

/// <summary>Finds the entity a game object of type T is mapped to.</summary>
public interface IMappedEntityManager<T> where T : unmanaged
{
    /// <summary>The default game object (none) is never mapped.</summary>
    bool IsMapped(T gameObject, [NotNullWhen(true)] out Entity? entity);
}
