using OblivionMpCSharpMod.Tests.Start;

namespace OblivionMpCSharpMod.Tests.Sdk;

/// <summary>J47: the character events bridge, between two games through the relay.</summary>
[Collection("Game host")]
public class CharacterEventsBridgeTests
{
    [Fact]
    public void A_shield_bash_in_one_game_is_replayed_once_in_the_other_with_both_pawns_mapped_to_that_game()
    {
        using var players = new TwoPlayers();
        players.JoinArea();
        players.MeetInCell();

        // A's player (pawn 0x1000) bashes B's character, which A's game shows as pawn 0x2010.
        players.A.Session.Run("event ShieldBashHitEvent Attacker=4096 Struck=8208 ActionIndex=3 @4096");
        players.RunUntil(() => players.B.Log.Contains("[game] event ShieldBashHitEvent"));

        // In B's game the attacker is A's actor there and the struck one B's own player. The replay runs
        // at its handler's stage only, once, and not in the game that raised it.
        Assert.Single(players.B.Log.Split('\n'), l => l.StartsWith("[game] event ShieldBashHitEvent { Attacker=8208, Struck=4096, ActionIndex=3 }"));
        Assert.DoesNotContain("[game] event ShieldBashHitEvent", players.A.Log);
    }

    [Fact]
    public void A_dock_on_furniture_the_server_made_in_a_cell_is_replayed_on_that_furniture_in_the_other_game()
    {
        using var players = new TwoPlayers();
        players.JoinArea();
        players.MeetInCell();
        players.Relay.Command("make Furniture Tamriel 7300 7");
        // Each game loads cell 7 with the furniture's reference, which the server holds already, so it makes no NPC of it.
        foreach (var player in new[] { players.A, players.B })
            player.Session.Run("discover 7 7300 14");
        players.RunUntil(() => players.A.Log.Contains(", 0x2020, 29440, 0)") && players.B.Log.Contains(", 0x2020, 29440, 0)"));
        Assert.DoesNotContain("NPC", players.RelayLog);

        // A's player sits on it: pawn 0x2020 (8224) in both games, where A's character is the actor 0x2010 (8208) B's game spawned for it.
        players.A.Session.Run("event DockEvent DockingActor=4096 DockTarget=8224 MarkerNumber=2 SitSleepState=SittingOnFurnitureToEat @4096");
        players.RunUntil(() => players.B.Log.Contains("[game] event DockEvent"));
        Assert.Contains("[game] event DockEvent { DockingActor=8208, DockTarget=8224, MarkerNumber=2,", players.B.Log);
    }
}
