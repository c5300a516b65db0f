// Part of a stand-in for the BraviLor multiplayer framework, written from the project's callers.
namespace BraviLor.SDK.Archetypes;

/// <summary>
/// Marks a shape whose entities can be looked up by a key of type TKey, e.g. a mapped actor by its
/// pawn address; <see cref="IndexRegistry"/> records which component holds the key.
/// </summary>
public interface IIndexed<TKey>
{
}
