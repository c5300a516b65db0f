/*
 * Extends the generic synchronization contract for ReadyMainCharacter with the players in the
 * current area, every dropped item, and a call that spawns a dropped item.
 */
using BraviLor.SDK.Common.Entities;
using BraviLor.Relay.Common.Oblivion;
using OblivionMP.SDK.Entities.DroppedItem;
using OblivionMP.SDK.Entities.Player;

namespace OblivionMP.SDK.Api;

[Obsolete("Use IPlayers, IItems and IEntities instead.")]
public interface IOblivionSyncApi : ISynchronizationApi<ReadyMainCharacter>
{
    IEnumerable<ReadyMainCharacter> AreaPlayers { get; }
    IEnumerable<ReadyDroppedItem> AllDroppedItems { get; }
    void SpawnDroppedItem(FormId item, int stackSize, System.Numerics.Vector3 position,
        float durability = -1f, float charge = -1f);
}
