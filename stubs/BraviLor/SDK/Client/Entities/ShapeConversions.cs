// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using BraviLor.SDK.Archetypes;

namespace BraviLor.SDK.Client.Entities;

/// <summary>Views one entity through another shape, when its components match that shape's.</summary>
public static class ShapeConversions
{
    extension(IArchetypeQueryable shape)
    {
        /// <summary>The same entity through shape T, which the caller knows it carries.</summary>
        public T As<T>() where T : struct, IArchetypeQueryable => Entities.Shape<T>(shape.Handle.Entity);

        public bool TryAs<T>(out T result) where T : struct, IArchetypeQueryable
        {
            var entity = shape.Handle.Entity;
            var matches = !entity.IsNull && default(T).Components.IsMatchedBy(entity);
            result = matches ? Entities.Shape<T>(entity) : default;
            return matches;
        }
    }
}
