// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using System.Diagnostics.CodeAnalysis;
using BraviLor.Api.Multiplayer.ECS.Values;
using Friflo.Engine.ECS;

namespace BraviLor.Api.Multiplayer.ECS.Managers;

/// <summary>Finds the local entity that stands for a networked entity.</summary>
public interface INetworkedEntityManager
{
    bool TryGetEntityByNetworkId(NetworkId netId, [NotNullWhen(true)] out Entity? entity);
}
