// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
namespace BraviLor.Api.Mapping.Events;

/// <summary>Routes mapped events by the archetype of the entity they concern; the host registers it.</summary>
public class ArchetypeEventRouter
{
}
