// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using System.Diagnostics.CodeAnalysis;
using BraviLor.Api.ECS.Worlds;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Api.Multiplayer.ECS.Values;
using Friflo.Engine.ECS;

namespace BraviLor.Api.Multiplayer.ECS.Managers;

/// <summary>
/// An index from network id to the world's entity carrying that id in its metadata. The world
/// reports no creations or deletions, so the index is checked on each hit and rebuilt from the
/// world when it misses or is stale.
/// </summary>
public class NetworkedEntityManager(Store world) : INetworkedEntityManager
{
    private readonly Lock _lock = new();
    private readonly Dictionary<NetworkId, Entity> _byNetId = [];

    public bool TryGetEntityByNetworkId(NetworkId netId, [NotNullWhen(true)] out Entity? entity)
    {
        lock (_lock)
        {
            if (!(_byNetId.TryGetValue(netId, out var known) && Carries(known, netId)))
            {
                Rebuild();
            }

            if (_byNetId.TryGetValue(netId, out known))
            {
                entity = known;
                return true;
            }
        }

        entity = null;
        return false;
    }

    private static bool Carries(Entity entity, NetworkId netId)
        => !entity.IsNull
           && entity.TryGetComponent<MetadataComponent>(out var metadata)
           && metadata.NetId == netId;

    private void Rebuild()
    {
        _byNetId.Clear();
        world.Query<MetadataComponent>().ForEachEntity((ref MetadataComponent metadata, Entity entity) =>
        {
            // The default id names no entity, so entities not yet given one are left out.
            if (metadata.NetId != default)
                _byNetId[metadata.NetId] = entity;
        });
    }
}
