// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Api.Multiplayer.ECS.Managers;
using BraviLor.Api.Multiplayer.ECS.Values;

namespace BraviLor.SDK.Client.Relay.State;

/// <summary>
/// Tells whether this client owns a networked entity: its owner is the local player. While not
/// connected the client owns nothing.
/// </summary>
public class ClientOwnershipManager(ClientState state, INetworkedEntityManager entities)
{
    public bool OwnsEntity(MetadataComponent metadata)
        => state.LocalPlayerId is { } local && metadata.Owner == local;

    /// <summary>An unknown network id is not owned.</summary>
    public bool OwnsEntity(NetworkId netId)
        => entities.TryGetEntityByNetworkId(netId, out var entity)
           && entity.Value.TryGetComponent<MetadataComponent>(out var metadata)
           && OwnsEntity(metadata);
}
