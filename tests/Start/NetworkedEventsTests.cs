extern alias relayserver;
using GameHost;
using relayserver::RelayServer;

namespace OblivionMpCSharpMod.Tests.Start;

/// <summary>A game event bridged to a networked event, raised in one game and delivered through the relay stand-in to the other.</summary>
[Collection("Game host")]
public class NetworkedEventsTests
{
    private sealed record Player(Session Session, StringWriter Output);

    private static Player Join(int port, string clientId)
    {
        var dir = Layout.Prepare(new Options(Path.Combine(Path.GetTempPath(), "oblivionmp-test-" + Guid.NewGuid()), port, clientId, null, null, 30));
        var output = new StringWriter();
        var session = new Session(new ModHost(Path.Combine(dir, "OblivionMpCSharpMod.dll")), new Game(output), output);
        session.Start();
        return new Player(session, output);
    }

    private static void RunUntil(Relay relay, Player a, Player b, Func<bool> done)
    {
        for (var frame = 0; frame < 500 && !done(); frame++)
        {
            relay.Poll();
            a.Session.Frame(1f / 30);
            b.Session.Frame(1f / 30);
            Thread.Sleep(20);
        }

        Assert.True(done(), $"A:\n{a.Output}\nB:\n{b.Output}");
    }

    [Fact]
    public void A_weather_change_in_one_game_is_raised_as_the_networked_event_and_delivered_to_the_other_player_of_the_area()
    {
        var log = new List<string>();
        var relay = new Relay(line => { lock (log) log.Add(line); }, 1024);
        relay.Start(0);
        var a = Join(relay.Port, "44444444-4444-4444-4444-444444444444");
        var b = Join(relay.Port, "55555555-5555-5555-5555-555555555555");
        try
        {
            a.Session.Run("level Tamriel");
            b.Session.Run("level Tamriel");
            RunUntil(relay, a, b, () => a.Output.ToString().Contains("Bound the local main character") &&
                                       b.Output.ToString().Contains("Bound the local main character"));

            a.Session.Run("weather Tamriel 38EEE 0.25");
            RunUntil(relay, a, b, () => b.Output.ToString().Contains("Networked OblivionMP.SDK.Common.Events.WeatherChangeEvent from player"));
            Assert.Contains("Raised networked WeatherChangeEvent", a.Output.ToString());
            Assert.Contains(log, line => line.Contains("raised WeatherChangeEvent: accepted, delivered to 1 player(s)"));
        }
        finally
        {
            a.Session.Stop();
            b.Session.Stop();
            relay.Stop();
        }

        Assert.DoesNotContain("Exception", a.Output.ToString() + b.Output.ToString());
    }
}
