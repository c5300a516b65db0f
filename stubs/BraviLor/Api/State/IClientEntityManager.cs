// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using BraviLor.Api.Idents;
using BraviLor.SDK.Client.Relay.State;
using Friflo.Engine.ECS;

namespace BraviLor.Api.State;

/// <summary>Makes the networked entities this client creates itself.</summary>
public interface IClientEntityManager
{
    /// <summary>An entity of the area this client is in, with its components set by <paramref name="build"/>.</summary>
    Entity CreateAreaEntity(ArchetypeId archetype, Action<EntityBuilder> build);
}
