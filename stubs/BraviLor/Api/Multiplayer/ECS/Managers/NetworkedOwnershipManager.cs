// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using BraviLor.Api.Idents;
using BraviLor.Api.Multiplayer.ECS.Components;
using Friflo.Engine.ECS;

namespace BraviLor.Api.Multiplayer.ECS.Managers;

/// <summary>Keeps track of who owns each networked entity; the host registers it for the handlers that ask.</summary>
public class NetworkedOwnershipManager
{
    /// <summary>The owner is the one in the entity's metadata; an entity without metadata is not networked and has none.</summary>
    public bool TryGetOwner(Entity entity, out PlayerId owner)
    {
        var networked = entity.TryGetComponent<MetadataComponent>(out var metadata);
        owner = metadata.Owner;
        return networked;
    }
}
