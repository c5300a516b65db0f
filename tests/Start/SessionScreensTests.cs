/*
 * Drives two players through TwoPlayers and checks the session screens through the game calls each
 * game's log records: lobby entries and the connected count, the ping indicator, the kicked banner
 * once the relay stops, area join, master and leave callbacks, and the death and rebirth prompt.
 * Each test waits with RunUntil, which polls the relay and runs one frame of each game at a time
 * until a log condition holds. It then asserts on lines already logged.
 */
namespace OblivionMpCSharpMod.Tests.Start;

/// <summary>The screens that show the session between two players: lobby status, disconnect banner, areas and their master.</summary>
[Collection("Game host")]
public class SessionScreensTests
{
    [Fact]
    public void Each_lobby_lists_the_other_player_the_ping_shows_and_the_banner_shows_the_kick_text_when_the_relay_stops()
    {
        using var players = new TwoPlayers();
        players.JoinArea();
        // Each lobby lists only the other player. Called matches a line that starts with the path
        // followed by "(0x" and ends with the given value as the last argument.
        players.RunUntil(() => players.A.Called("LobbyStatusWidget.AddPlayer", "\"Player 2\"") && players.B.Called("LobbyStatusWidget.AddPlayer", "\"Player 1\""));
        // This only checks that B set a count at all. The sequence of counts is checked in the
        // master test.
        Assert.Contains("LobbyStatusWidget.SetConnectedCount(0x", players.B.Log);
        // Each game shows every player's nickname as the relay named it.
        Assert.Contains("[game] NativeImports.SetPlayerNickname(1, Player 1)", players.B.Log);
        Assert.Contains("[game] NativeImports.SetPlayerNickname(2, Player 2)", players.A.Log);

        // The relay's measured latency reaches each game's ping indicator while connected.
        players.RunUntil(() => players.A.Log.Contains("[game] PingIndicatorWidget.SetPingValue(0x") &&
                               players.B.Log.Contains("[game] PingIndicatorWidget.SetPingValue(0x"));
        // The indicator was shown and never hidden while the relay ran. The hide at the end of the
        // test therefore comes only from the relay stopping.
        Assert.True(players.A.Called("PingIndicatorWidget.SetVisibility", "1"));
        Assert.False(players.A.Called("PingIndicatorWidget.SetVisibility", "0"));
        Assert.True(players.A.GameSeesConnected);

        // Once stopped, later RunUntil frames no longer poll the relay, and Dispose stops the
        // sessions without handing them the relay's Poll.
        players.StopRelay();
        // Text reads the built-in text in the player's culture, so the expected banner follows the
        // culture the game set.
        var kicked = $"\"{players.A.Text("Kicked")}\"";
        players.RunUntil(() => players.A.Called("InfoMessageWidget.SetText", kicked) && players.A.Called("InfoMessageWidget.SetVisibility", "1") &&
                               players.B.Called("InfoMessageWidget.SetText", kicked) && players.B.Called("InfoMessageWidget.SetVisibility", "1"));
        Assert.False(players.A.GameSeesConnected);
        Assert.True(players.A.Called("PingIndicatorWidget.SetVisibility", "0"));
    }

    [Fact]
    public void Joining_tells_the_game_the_first_in_is_master_num_six_moves_the_master_and_leaving_tells_the_game()
    {
        using var players = new TwoPlayers();
        var (a, b) = (players.A, players.B);
        players.JoinArea();
        Assert.Contains("[game] AreaManager.OnJoinedArea(0x", a.Log);
        Assert.Contains("[game] AreaManager.OnJoinedArea(0x", b.Log);
        // A went in first, so A should become master. The state may arrive after the join
        // callbacks, so this waits for it.
        players.RunUntil(() => a.AreaFlag("GetIsMasterClient"));
        Assert.True(a.AreaFlag("GetIsInRoom") && b.AreaFlag("GetIsInRoom"));
        Assert.False(b.AreaFlag("GetIsMasterClient"));

        // NUM_SIX makes B's game ask the relay to rotate cell masters. The relay log names player
        // 2 as the sender.
        b.Session.Run("key NUM_SIX");
        players.RunUntil(() => b.AreaFlag("GetIsMasterClient") && !a.AreaFlag("GetIsMasterClient"));
        Assert.Contains("player 2 -> server: RotateCellMasters", players.RelayLog);
        // Each game is told of each master change, a second one alike to the first too: A asks for the master back.
        a.Session.Run("key NUM_SIX");
        players.RunUntil(() => a.AreaFlag("GetIsMasterClient") &&
                               new[] { a, b }.All(p => p.Log.Split('\n').Count(l => l.StartsWith("[game] AreaManager.OnMasterChanged(0x")) == 2));

        a.Session.Run("endlevel");
        players.RunUntil(() => a.Log.Contains("[game] AreaManager.OnLeftArea(0x") && !a.AreaFlag("GetIsInRoom"));
        // B's lobby counts A in, then out again: the count going back shows.
        players.RunUntil(() => b.Log.Split('\n').Where(l => l.Contains("LobbyStatusWidget.SetConnectedCount(")).Select(l => l.TrimEnd()[^2..]).SequenceEqual(["1)", "2)", "1)"]));
        // Once A has left, B stays in the room and holds the master role.
        Assert.True(b.AreaFlag("GetIsInRoom") && b.AreaFlag("GetIsMasterClient"));
    }

    [Fact]
    public void The_local_players_death_shows_the_rebirth_prompt_and_r_rebirths()
    {
        using var players = new TwoPlayers();
        var (a, b) = (players.A, players.B);
        players.JoinArea();

        // Both the event's Actor and its target are 4096, the pawn the local main character is
        // bound to, so the death is the local player's.
        a.Session.Run("event CharacterDiedEvent Actor=4096 @4096");
        players.RunUntil(() => a.Called("GameMessageWidget.SetVisibility", "1"));
        Assert.True(a.Called("GameMessageWidget.SetMainText", $"\"{a.Text("YouDied")}\""));
        // PressToRebirth is a format string, and "R" fills its placeholder, giving the key named
        // in the prompt.
        Assert.True(a.Called("GameMessageWidget.SetSecondText", $"\"{string.Format(a.Text("PressToRebirth"), "R")}\""));

        a.Session.Run("key R");
        players.RunUntil(() => a.Log.Contains("[game] event CharacterRebirthEvent { Actor=4096 }"));
        Assert.True(a.Called("GameMessageWidget.SetVisibility", "0"));
        // A's death changes only A's screen.
        Assert.False(b.Called("GameMessageWidget.SetVisibility", "1"));
    }
}
