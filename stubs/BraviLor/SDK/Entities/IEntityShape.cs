// Part of a stand-in for the BraviLor multiplayer framework, written from the project's callers.
namespace BraviLor.SDK.Entities;

/// <summary>
/// A typed view over one entity: archetype shapes, mixins and chunk views all expose the entity
/// they stand for.
/// </summary>
public interface IEntityShape
{
    EntityHandle Handle { get; }
}
