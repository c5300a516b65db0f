// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using Friflo.Engine.ECS;

namespace BraviLor.Api.Multiplayer.ECS.Components;

/// <summary>Marks a component whose value is replicated to the other clients.</summary>
public interface INetworkedComponent : IComponent
{
}
