/*
 * Runs LocalPlayerCellTrackingSystem and ActiveCellTrackingSystem together over characters in
 * exterior cells, with ActorGame as the game and a TesUeRegistry that resolves nothing. The local
 * character's cell decides which active cells are requested through the relay, and other players'
 * characters inside that grid are spawned. A character outside it is not spawned, and one left
 * outside after the local player moves is despawned. The test steps through request, grant and
 * move.
 */
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using BraviLor.Api.ECS.Components;
using BraviLor.Api.Idents;
using BraviLor.Relay.Common.Oblivion;
using BraviLor.Relay.Common.Oblivion.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Values;
using Friflo.Engine.ECS;
using Microsoft.Extensions.Logging.Abstractions;
using OblivionMpCSharpMod.ECS.Components;
using OblivionMpCSharpMod.ECS.Registry;
using OblivionMpCSharpMod.ECS.Systems;

namespace OblivionMpCSharpMod.Tests.Systems;

/// <summary><see cref="LocalPlayerCellTrackingSystem"/> and <see cref="ActiveCellTrackingSystem"/>, which share one tracker.</summary>
[Collection(nameof(ActorGameCollection))]
public unsafe class CellTrackingTests
{
    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
    private static uint FindBaseId(void* target, uint refId) => 0;

    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
    private static nint FindOwner(void* target, uint refId) => 0;

    /// <summary>
    /// Places a character in exterior cell (x, y) at position (x, y, 0) with base form 7, with no
    /// local ref and a zero mapping, so a spawn logs "00000007" and "&lt;x, y, 0&gt;".
    /// </summary>
    private static Entity Character(SyncWorld sync, ulong netId, PlayerId player, int x, int y)
    {
        var character = sync.Networked(netId, player);
        character.Set(new MainCharacterComponent { PlayerId = player });
        character.Set(new ParentCellComponent { Kind = ParentCellKind.Exterior, X = x, Y = y });
        character.Set(new TransformComponent { Position = new Vector3(x, y, 0) });
        character.Set(new LocalRefIdComponent());
        character.Set(new BaseIdComponent { BaseId = new FormId(7) });
        character.Set(new MappingComponent<nint>(0));
        return character;
    }

    [Fact]
    public void The_local_cell_asks_for_the_grid_around_it_and_other_players_are_spawned_and_despawned_by_it()
    {
        var sync = new SyncWorld();
        var actors = ActorGame.Create();
        var tesUe = new TesUeRegistry();
        tesUe.BindNative(new() { Target = (void*)1, FindBaseId = &FindBaseId, FindOwner = &FindOwner });
        var tracker = new LocalPlayerCellTrackingSystem(sync.EventBus, sync.Ownership, sync.Relay, sync.ClientState, NullLogger.Instance);
        // Added first, so within each update it runs before the system that uses it.
        sync.Root.Add(tracker);
        sync.Root.Add(new ActiveCellTrackingSystem(sync.EventBus, sync.Ownership, actors, tracker, sync.Forms, tesUe, NullLogger.Instance));

        var local = Character(sync, 1, SyncWorld.Local, 3, 4);
        var near = Character(sync, 2, SyncWorld.Other, 4, 5);
        // Cell (10, 10) lies well outside the grid around (3, 4), so this character is never
        // spawned.
        Character(sync, 3, SyncWorld.Other, 10, 10);

        sync.Update();
        // The grid is the 3 by 3 block around the local cell: for (3, 4) that is x 2 to 4 and y 3
        // to 5, nine cells.
        var grid = from x in new[] { 2, 3, 4 } from y in new[] { 3, 4, 5 } select OblivionCellIds.Exterior(x, y);
        // Both sides are sorted by RawValue, so the order of the requested cells does not matter.
        Assert.Equal(grid.OrderBy(cell => cell.RawValue), sync.Relay.RequestedActiveCells!.Value.ToArray().OrderBy(cell => cell.RawValue));
        // Only near, at (4, 5), lies in that grid, so it is the one spawn.
        Assert.Equal([$"spawn {near.Id} 00000007 at <4, 5, 0>"], ActorGame.Calls);

        // Granted: the same cells are not asked for again, and nothing is spawned twice.
        sync.ClientState.SetActiveCells(sync.Relay.RequestedActiveCells!.Value.ToArray());
        // Resetting to null lets the next check tell whether a new request was made.
        sync.Relay.RequestedActiveCells = null;
        sync.Update();
        Assert.Null(sync.Relay.RequestedActiveCells);
        // Still only the spawn from the first update.
        Assert.Single(ActorGame.Calls);

        // The local player walks away: the new grid is asked for and the player left behind goes.
        local.GetComponent<ParentCellComponent>().X = 20;
        sync.Update();
        // With x 20 and y still 4 the new grid spans x 19 to 21 and y 3 to 5, which includes (21,
        // 5).
        Assert.Contains(OblivionCellIds.Exterior(21, 5), sync.Relay.RequestedActiveCells!.Value.ToArray());
        // near at (4, 5) is outside the new grid, so its despawn is the latest call.
        Assert.Equal($"despawn {near.Id}", ActorGame.Calls[^1]);
    }
}
