using OblivionMpCSharpMod.Tests.Start;

namespace OblivionMpCSharpMod.Tests.Sdk;

/// <summary>J54: the script events bridge, from the game that detects a script event to the other player's game.</summary>
[Collection("Game host")]
public class ScriptEventsBridgeTests
{
    [Fact]
    public void An_activation_by_one_player_is_replayed_in_the_other_game_with_that_games_ref_of_the_player()
    {
        using var players = new TwoPlayers();
        players.JoinArea();
        players.MeetInCell();

        // A's player (ref 0x14) activates ref 0001ADB0, whose script 1388 rolls with seed 7.
        players.A.Session.Run("event ScriptEventDetectedEvent Kind=Activation RefId=110000 InstigatorRefId=20 ScriptId=5000 Seed=7");
        players.RunUntil(() => players.B.Log.Contains("[game] event ScriptEventReceivedEvent"));

        // B's game knows A's player as the actor it spawned, ref FF000800.
        Assert.Contains("[game] event ScriptEventReceivedEvent { Kind=Activation, RefId=110000, InstigatorRefId=4278192128, FormId=0, Button=-1, Seed=7 }",
            players.B.Log);
        Assert.DoesNotContain("[game] event ScriptEventReceivedEvent", players.A.Log);
    }
}
