// Part of a stand-in for the BraviLor multiplayer framework, written from the project's callers.
namespace BraviLor.SDK.Entities;

/// <summary>Called with an entity that gained or is losing the components a mixin observes.</summary>
public delegate void EntityHandler(EntityHandle entity);
