using System.Numerics;
using Friflo.Engine.ECS;
using OblivionMP.SDK.Archetypes.Mixins;
using OblivionMP.SDK.Common.Archetypes;
using BraviLor.Api.Idents;
using BraviLor.Api.Multiplayer.ECS.Systems;
using BraviLor.Relay.Common.Oblivion;
using BraviLor.Relay.Common.Oblivion.ECS.Components;
using BraviLor.SDK.Client.Entities;
using BraviLor.SDK.Client.Relay.State;
using BraviLor.SDK.Entities;

namespace OblivionMP.SDK.Internal;

internal class Items : IItems
{
    public Items(IEntities entities, IPlayers players, ClientState clientState, ReceiveSystem receiveSystem)
    {
        _entities = entities;
        _players = players;
        _clientState = clientState;
        _receiveSystem = receiveSystem;
    }
    
    public void SpawnDroppedItem(FormId itemId, int stackSize, Vector3 position)
    {
        // Both checks run on the caller's thread so a missing character or area throws here
        // instead of inside the scheduled callback.
        var player = _players.LocalMainCharacter
            ?? throw new InvalidOperationException("Cannot spawn a dropped item before the local main character exists.");

        if (_clientState.CurrentAreaId is not { } areaId
            || !_entities.TryLookup<BraviLor.SDK.Archetypes.Core.Area, AreaId>(areaId, out var area))
        {
            throw new InvalidOperationException("Cannot spawn a dropped item before the local player is in an area.");
        }
        
        // Entity creation is deferred to the receive system's scheduler; the player and area
        // captured now are used even if they change before it runs.
        _receiveSystem.Scheduler.Schedule(_ =>
        {
            var droppedItem = _entities.Create<DroppedItem>(area);
            droppedItem.Position = position;
            droppedItem.BaseId = itemId;
            droppedItem.StackSize = stackSize;
            // No condition or charge of its own (-1), as the old API spawns an item by default.
            EntityHandle.Of(in droppedItem).GetComponent<DroppedItemExtraDataComponent>() = new DroppedItemExtraDataComponent(-1, -1);
            // The dropped item takes the player's parent cell, not one derived from the given
            // position. The cell is read from the local main character when the queued work runs,
            // not when SpawnDroppedItem is called.
            droppedItem.ParentCellX = player.ParentCellX;
            droppedItem.ParentCellY = player.ParentCellY;
            droppedItem.ParentCellKind = player.ParentCellKind;
        });
    }

    private readonly IEntities _entities;
    private readonly IPlayers _players;
    private readonly ClientState _clientState;
    private readonly ReceiveSystem _receiveSystem;
}
