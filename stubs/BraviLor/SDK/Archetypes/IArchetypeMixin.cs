// Part of a stand-in for the BraviLor multiplayer framework, written from the project's callers.
namespace BraviLor.SDK.Archetypes;

/// <summary>
/// Marks a view that extends other archetypes with components of its own, as opposed to an
/// archetype shape; <see cref="ArchetypeRegistry.Extend"/> records which archetypes it extends.
/// </summary>
public interface IArchetypeMixin
{
}
