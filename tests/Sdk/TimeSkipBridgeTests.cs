using OblivionMpCSharpMod.Tests.Start;

namespace OblivionMpCSharpMod.Tests.Sdk;

/// <summary>J55: the time skip bridge of the SDK, loaded from the game folder's mods folder.</summary>
[Collection("Game host")]
public class TimeSkipBridgeTests
{
    [Fact]
    public void A_wait_in_one_game_goes_to_the_relay_as_a_time_skip_request_and_the_wait_menu_is_hidden_as_shipped()
    {
        using var players = new TwoPlayers();
        players.JoinArea();
        Assert.True(players.A.Called("SleepWaitControl.SetHideWaitMenu", "1"));

        players.A.Session.Run("event TimeSkipRequestEvent Hours=8 Sleeping=1");
        players.RunUntil(() => players.B.Log.Contains("Networked OblivionMP.SDK.Common.Events.TimeSkipRequestEvent from player"));
        Assert.Contains("raised TimeSkipRequestEvent: accepted, delivered to 1 player(s)", players.RelayLog);
    }

    [Fact]
    public void The_wait_menu_stays_shown_after_the_player_turns_hiding_off_in_the_sdk_config_of_the_game_folder()
    {
        var dir = Path.Combine(Path.GetTempPath(), "oblivionmp-test-" + Guid.NewGuid());
        Player.Join(0, "66666666-6666-6666-6666-666666666666", dir: dir).Session.Stop();
        // The player edits the settings the first start laid out; the next start with the same folder keeps the edit.
        File.WriteAllText(Path.Combine(dir, "mods", "OblivionMP.SDK", "config.json"), """{ "HideWaitMenu": false }""");
        var player = Player.Join(0, "66666666-6666-6666-6666-666666666666", dir: dir);
        player.Session.Stop();

        Assert.True(player.Called("SleepWaitControl.SetHideWaitMenu", "0"));
        Assert.Contains("The wait menu is shown (HideWaitMenu False", player.Log);
    }
}
