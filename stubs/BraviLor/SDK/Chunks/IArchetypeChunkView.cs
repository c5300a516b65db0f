// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using BraviLor.SDK.Archetypes;
using BraviLor.SDK.Entities;
using Friflo.Engine.ECS;

namespace BraviLor.SDK.Chunks;

/// <summary>
/// A typed view of one row of a chunk: the chunk's components, its entity column, a handle into
/// the chunk's world and the row. A chunk query makes one per entity it walks.
/// </summary>
public interface IArchetypeChunkView<TSelf> where TSelf : IArchetypeChunkView<TSelf>, allows ref struct
{
    /// <summary>Every component the view reads or writes; a chunk query walks the entities carrying them.</summary>
    static abstract ComponentSet Components { get; }

    /// <summary>The view of row <paramref name="index"/>; <paramref name="entities"/> is the chunk's first entity id.</summary>
    static abstract TSelf At(ComponentChunk own, ref readonly RawEntity entities, EntityHandle prototype, int index);
}
