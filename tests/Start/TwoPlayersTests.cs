extern alias relayserver;
using GameHost;
using relayserver::RelayServer;

namespace OblivionMpCSharpMod.Tests.Start;

/// <summary>Two game hosts and the relay stand-in on loopback, as two players run them.</summary>
[Collection("Game host")]
public class TwoPlayersTests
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

    /// <summary>Runs frames of the relay and both games until <paramref name="done"/> holds, at most 10 s.</summary>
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
    public void Players_connect_join_one_area_and_a_value_set_in_one_game_reaches_the_other()
    {
        var relay = new Relay(_ => { }, 1024);
        relay.Start(0);
        var a = Join(relay.Port, "11111111-1111-1111-1111-111111111111");
        var b = Join(relay.Port, "22222222-2222-2222-2222-222222222222");
        try
        {
            RunUntil(relay, a, b, () => a.Output.ToString().Contains("connected as player") && b.Output.ToString().Contains("connected as player"));

            a.Session.Run("level Tamriel");
            b.Session.Run("level Tamriel");
            RunUntil(relay, a, b, () => a.Output.ToString().Contains("Bound the local main character to pawn 1000") &&
                                       b.Output.ToString().Contains("Bound the local main character to pawn 1000"));
            Assert.Contains("AreaManager.OnJoinedArea", b.Output.ToString());
            // The pawn to network id table reaches the game once the main character is bound.
            Assert.Matches(@"NetworkIdRegistry\.Update\(0x[0-9A-F]+, &\{ Pawn=4096, NetId=", a.Output.ToString());

            a.Session.Run("set VitalsComponent.Hp 55");
            a.Session.Run("set TransformComponent.Position 100,200,300");
            RunUntil(relay, a, b, () => b.Output.ToString().Contains("VitalsComponent { Hp=55") &&
                                       b.Output.ToString().Contains("TransformComponent { Position=<100, 200, 300>"));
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
