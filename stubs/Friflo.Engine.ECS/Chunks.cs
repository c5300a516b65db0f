// Part of a stand-in for the Friflo.Engine.ECS library, written from the project's callers.
namespace Friflo.Engine.ECS;

/// <summary>A group of entities matched by a query with component type T1.</summary>
public readonly struct Chunks<T1> where T1 : struct, IComponent
{
    internal Chunks(IReadOnlyList<Entity> entities) => Entities = entities;

    public IReadOnlyList<Entity> Entities { get; }
}
