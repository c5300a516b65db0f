// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using Friflo.Engine.ECS;

namespace BraviLor.SDK.Chunks;

/// <summary>A run of entities a chunk view reads by index; a component is read and written in place on its entity.</summary>
public readonly struct ComponentChunk(Entity[] entities)
{
    public ref T As<T>(int index) where T : struct, IComponent => ref entities[index].GetComponent<T>();
}
