// Part of a stand-in for the BraviLor multiplayer framework, written from the project's callers.
using BraviLor.SDK.Entities;

namespace BraviLor.SDK.Archetypes;

/// <summary>
/// A shape a query can produce: the query sets the handle of each entity it yields through the
/// init accessor, and matches entities by <see cref="Components"/>.
/// </summary>
public interface IArchetypeQueryable
{
    EntityHandle Handle { get; init; }

    ComponentSet Components { get; }
}
