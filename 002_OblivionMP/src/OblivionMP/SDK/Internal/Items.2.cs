/*
 * Creates a dropped-item entity in the local player's current area. SpawnDroppedItem first checks
 * that a local main character exists and that the client state's current area id resolves to an
 * Area entity, throwing InvalidOperationException if either check fails. Only then does it hand
 * the entity creation to the receive system's scheduler, so nothing is scheduled when a check
 * fails.
 */
using System.Numerics;
using OblivionMp.Sdk.Common.Archetypes;
using OblivionMp.Sdk.Entities.Item;
using BraviLor.Api.Multiplayer.ECS.Systems;
using BraviLor.Relay.Client.State;
using BraviLor.Relay.Common.Oblivion;
using BraviLor.SDK.Archetypes.Core;
using BraviLor.SDK.Client.Entities;

namespace OblivionMp.Sdk.Internal;

internal class Items(IEntities entities, IPlayers players, ClientState clientState, ReceiveSystem receiveSystem) : IItems
{
    private readonly IEntities _entities = entities;
    private readonly IPlayers _players = players;
    private readonly ClientState _clientState = clientState;
    private readonly ReceiveSystem _receiveSystem = receiveSystem;

    public void SpawnDroppedItem(FormId itemId, int stackSize, Vector3 position)
    {
        var player = _players.LocalMainCharacter ?? throw new InvalidOperationException(
            "Cannot spawn a dropped item before the local main character exists.");
        // The area id must both be set and resolve to an Area; an id with no matching entity fails
        // the same way as a missing id.
        if (_clientState.CurrentAreaId is not { } areaId || !_entities.TryLookup(areaId, out Area area))
        {
            throw new InvalidOperationException("Cannot spawn a dropped item before the local player is in an area.");
        }

        // The area is fixed when this method is called. The player's cell values are read only
        // when the scheduled callback runs, which is after this method returns.
        _receiveSystem.Scheduler.Schedule(_ =>
        {
            var droppedItem = _entities.Create<DroppedItem>(area);
            droppedItem.Position = position;
            droppedItem.BaseId = itemId;
            droppedItem.StackSize = stackSize;

            // Copying the player's cell X, Y and kind puts the item in the player's cell.
            droppedItem.ParentCellX = player.ParentCellX;
            droppedItem.ParentCellY = player.ParentCellY;
            droppedItem.ParentCellKind = player.ParentCellKind;
        });
    }
}
