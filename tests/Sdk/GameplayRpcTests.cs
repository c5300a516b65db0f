using OblivionMpCSharpMod.Tests.Start;

namespace OblivionMpCSharpMod.Tests.Sdk;

/// <summary>The SDK's gameplay verbs between the players of an area, relayed client to client.</summary>
[Collection("Game host")]
public class GameplayRpcTests
{
    [Fact]
    public void A_melee_hit_in_one_game_reaches_the_other_between_the_same_two_characters()
    {
        using var players = new TwoPlayers();
        var (a, b) = (players.A, players.B);
        players.JoinArea();
        a.Session.Run("set ParentCellComponent.Kind Exterior");
        b.Session.Run("set ParentCellComponent.Kind Exterior");
        // Both games have told the mod of two pawns: their own character's and the other player's.
        players.RunUntil(() => a.Log.Contains("}, &2, 64)") && b.Log.Contains("}, &2, 64)"));

        // Each game spawned the other player's character as its first actor, 0x2010; its own is 0x1000.
        a.Session.Run("event MeleeHitEvent Attacker=4096 Struck=8208 IsPowerAttack=1 CritDamageMultiplier=2 ActionIndex=7 @4096");
        players.RunUntil(() => b.Log.Contains("[game] event MeleeHitEvent { Attacker=8208, Struck=4096, IsPowerAttack=1, CritDamageMultiplier=2, ActionIndex=7 }"));
        Assert.Contains("player 1 -> area: client code 1040 relayed", players.RelayLog);
        // That actor is the only one each game has for the other player's character.
        Assert.All(new[] { a, b }, p => Assert.True(p.Game.EntityOf(0x2010) != 0 && p.Game.EntityOf(0x2020) == 0));
    }

    [Fact]
    public void A_group_time_skip_is_refused_while_another_player_is_in_dialogue_or_combat_and_else_applied_by_the_area_master()
    {
        using var players = new TwoPlayers();
        var (a, b) = (players.A, players.B);
        players.JoinArea();
        const string request = "event GroupTimeSkipRequestEvent GameHour=20 GameDaysPassed=3 TimeScale=30";

        Busy(players, "InDialogue true", 1);
        b.Session.Run(request);
        players.RunUntil(() => b.Log.Contains($"\"{b.Text("GroupActionPlayerInDialogue")}\", Center"));

        // Combat outranks dialogue.
        Busy(players, "InCombat true", 2);
        b.Session.Run(request);
        players.RunUntil(() => b.Log.Contains($"\"{b.Text("GroupActionPlayerInCombat")}\", Center"));
        Assert.DoesNotContain("[game] event GroupTimeSkipResultEvent", a.Log + b.Log);

        Busy(players, "InCombat false", 3);
        Busy(players, "InDialogue false", 4);
        b.Session.Run(request);
        const string applied = "[game] event GroupTimeSkipResultEvent { GameHour=20, GameDaysPassed=3, TimeScale=30 }";
        players.RunUntil(() => b.Log.Contains(applied) && a.Log.Contains(applied));
    }

    /// <summary>A (the area's master) sets its activity; it is the change'th the relay passes on, and B has it some frames later.</summary>
    private static void Busy(TwoPlayers players, string activity, int change)
    {
        players.A.Session.Run($"set PlayerActivityComponent.{activity}");
        players.RunUntil(() => players.RelayLog.Split("PlayerActivityComponent of 5 set by player 1").Length > change);
        var frames = 0;
        players.RunUntil(() => frames++ >= 15);
    }
}
