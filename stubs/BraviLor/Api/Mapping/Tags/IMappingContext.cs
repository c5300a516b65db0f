// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
namespace BraviLor.Api.Mapping.Tags;

/// <summary>
/// Marks a mapped type (a component or a game event) whose mapping policy decides with a TContext,
/// usually the entity the data or event concerns.
/// </summary>
public interface IMappingContext<TContext>
{
}
