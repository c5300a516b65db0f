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
}
