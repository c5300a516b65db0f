/*
 * Raises a weather change and a time change in A's game and waits until B receives the time
 * change. It then checks A's log and the relay log for both events being raised, accepted and
 * delivered to one player.
 */
namespace OblivionMpCSharpMod.Tests.Start;

/// <summary>A game event bridged to a networked event, raised in one game and delivered through the relay stand-in to the other.</summary>
[Collection("Game host")]
public class NetworkedEventsTests
{
    [Fact]
    public void A_weather_and_a_time_change_in_one_game_are_raised_as_networked_events_and_delivered_to_the_other_player_of_the_area()
    {
        using var players = new TwoPlayers("44444444-4444-4444-4444-444444444444", "55555555-5555-5555-5555-555555555555");
        players.JoinArea();

        players.A.Session.Run("weather Tamriel 38EEE 0.25");
        players.A.Session.Run("event TimeChangeEvent AreaId=Tamriel GameHour=13.5");
        players.RunUntil(() => players.B.Log.Contains("Networked OblivionMP.SDK.Common.Events.TimeChangeEvent from player"));
        // Only the weather change is checked on A's side; the time change is checked by B
        // receiving it.
        Assert.Contains("Raised networked WeatherChangeEvent", players.A.Log);
        Assert.Contains("raised WeatherChangeEvent: accepted, delivered to 1 player(s)", players.RelayLog);
        Assert.Contains("raised TimeChangeEvent: accepted, delivered to 1 player(s)", players.RelayLog);
        Assert.DoesNotContain("Exception", players.A.Log + players.B.Log);
    }
}
