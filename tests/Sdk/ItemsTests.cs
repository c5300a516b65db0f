using System.Numerics;
using OblivionMpCSharpMod.Tests.Start;

namespace OblivionMpCSharpMod.Tests.Sdk;

/// <summary>The SDK's items API, as a mod calls it.</summary>
[Collection("Game host")]
public class ItemsTests
{
    [Fact]
    public void A_dropped_item_spawned_through_the_sdk_in_one_game_lies_in_the_other_game_too()
    {
        using var players = new TwoPlayers();
        var (a, b) = (players.A, players.B);
        players.JoinArea();
        a.Session.Run("set ParentCellComponent.Kind Exterior");
        players.RunUntil(() => players.RelayLog.Contains("ParentCellComponent of 5 set by player 1"));

        // The SDK is loaded beside the mod, and its services are in the mod's container.
        var sdk = a.Mod.Context.Assemblies.Single(assembly => assembly.GetName().Name == "OblivionMP.SDK");
        var container = a.Service("Container");
        var items = container.GetType().GetInterface("DryIoc.IResolver")!.GetMethod("Resolve")!.Invoke(container, [sdk.GetType("OblivionMP.SDK.IItems")])!;
        var sword = Activator.CreateInstance(a.Mod.Type("BraviLor.Relay.Common.Oblivion.FormId"), 0xC1u);
        items.GetType().GetMethod("SpawnDroppedItem")!.Invoke(items, [sword, 3, new Vector3(1, 2, 3)]);

        // B's game is handed the item's stack and placement as for any dropped item of its area, with no condition or charge of its own.
        players.RunUntil(() => b.Log.Contains("StackCountComponent { Count=3 }") && b.Log.Contains("TransformComponent { Position=<1, 2, 3>"));
        players.RunUntil(() => b.Log.Contains("DroppedItemExtraDataComponent { Durability=-1, Charge=-1"));
        Assert.Contains("player 1 made DroppedItem", players.RelayLog);
    }
}
