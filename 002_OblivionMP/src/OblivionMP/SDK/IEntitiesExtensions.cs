using OblivionMP.SDK.Common.Archetypes;
using BraviLor.SDK.Archetypes.Core;
using BraviLor.SDK.Client.Entities;

namespace OblivionMP.SDK;

/// <summary>
/// Typed entity-query helpers.
/// </summary>
public static class IEntitiesExtensions {
    /// <summary>
    /// Each property builds a fresh query per access; callers in a loop should hold on to the
    /// returned query instead of re-reading the property.
    /// </summary>
    extension(IEntities entities) {
        /// <summary>Every spawned player.</summary>
        public EntityQuery<Player> AllPlayers
            => entities.Query<Player>();

        /// <summary>Every main character.</summary>
        public EntityQuery<MainCharacter> AllMainCharacters
            => entities.Query<MainCharacter>();

        /// <summary>Every dropped item.</summary>
        public EntityQuery<DroppedItem> AllDroppedItems
            => entities.Query<DroppedItem>();
    }
}
