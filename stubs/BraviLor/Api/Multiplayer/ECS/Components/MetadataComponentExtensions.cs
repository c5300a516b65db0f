// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using Friflo.Engine.ECS;

namespace BraviLor.Api.Multiplayer.ECS.Components;

public static class MetadataComponentExtensions
{
    /// <summary>The entity's metadata in place; throws when the entity has none.</summary>
    public static ref MetadataComponent GetMeta(this Entity entity) => ref entity.GetComponent<MetadataComponent>();
}
