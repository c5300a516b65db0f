// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using BraviLor.Api.Idents;

namespace BraviLor.Api.ECS.Registry;

/// <summary>
/// Where archetypes are registered: the world. Ids are handed out in registration order, so every
/// client that registers the same archetypes in the same order agrees on them.
/// </summary>
public interface IArchetypeRegistry
{
    ArchetypeId RegisterArchetype(ArchetypeBuilder builder);
}

/// <summary>Registers a set of archetypes with the world when the world is created.</summary>
public interface IArchetypeRegistration
{
    void Register(IArchetypeRegistry world);
}

/// <summary>
/// Pairs the full names of typed archetype shapes with the archetype ids registered for them, so
/// shapes can be bound to ids once registration has run.
/// </summary>
public interface IArchetypeShapeBindings
{
    IEnumerable<(string FullName, ArchetypeId Id)> Bindings { get; }
}
