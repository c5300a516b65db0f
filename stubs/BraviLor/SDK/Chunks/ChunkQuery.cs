// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using BraviLor.SDK.Entities;
using Friflo.Engine.ECS;

namespace BraviLor.SDK.Chunks;

/// <summary>A query walked as chunk views; here one chunk holds every matching entity.</summary>
public static class ChunkQuery<TView> where TView : IArchetypeChunkView<TView>, allows ref struct
{
    /// <summary>Yields the view of each entity of the chunk in turn.</summary>
    public struct Enumerator
    {
        private readonly Entity[] _entities;
        private readonly RawEntity[] _ids;
        private int _index;

        internal Enumerator(Entity[] entities)
        {
            _entities = entities;
            _ids = [.. entities.Select(entity => entity.RawEntity)];
            _index = -1;
        }

        public bool MoveNext() => ++_index < _entities.Length;

        public TView Current => TView.At(new ComponentChunk(_entities), in _ids[0], new EntityHandle(_entities[0]), _index);
    }
}
