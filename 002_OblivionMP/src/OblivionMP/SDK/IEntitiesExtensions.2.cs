using OblivionMp.Sdk.Common.Archetypes;
using BraviLor.SDK.Archetypes.Core;
using BraviLor.SDK.Client.Entities;

namespace OblivionMp.Sdk;

public static class IEntitiesExtensions
{
    /// <summary>
    /// Each property starts a new query over the given entity store every time it is read.
    /// </summary>
    extension(IEntities entities)
    {
        public EntityQuery<Player> AllPlayers => entities.Query<Player>();

        public EntityQuery<MainCharacter> AllMainCharacters => entities.Query<MainCharacter>();

        public EntityQuery<DroppedItem> AllDroppedItems => entities.Query<DroppedItem>();
    }
}
