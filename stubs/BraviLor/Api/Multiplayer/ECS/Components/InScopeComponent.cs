// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using Friflo.Engine.ECS;

namespace BraviLor.Api.Multiplayer.ECS.Components;

/// <summary>
/// Names the scope entity (a cell's) that a networked entity was delivered in, so its users can read
/// the scope's state, such as whether the cell is discovered.
/// </summary>
public struct InScopeComponent : IComponent
{
    public Entity ScopeEntity;
}
