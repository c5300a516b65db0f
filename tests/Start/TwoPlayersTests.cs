extern alias relayserver;
using System.Text.RegularExpressions;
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
    private static void RunUntil(Relay relay, Player a, Player? b, Func<bool> done)
    {
        for (var frame = 0; frame < 500 && !done(); frame++)
        {
            relay.Poll();
            a.Session.Frame(1f / 30);
            b?.Session.Frame(1f / 30);
            Thread.Sleep(20);
        }

        Assert.True(done(), $"A:\n{a.Output}\nB:\n{b?.Output}");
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

    [Fact]
    public void A_level_reload_hands_over_connected_and_area_and_the_restore_completes_one_update_after_the_area_is_joined_again()
    {
        var relay = new Relay(_ => { }, 1024);
        relay.Start(0);
        var a = Join(relay.Port, "33333333-3333-3333-3333-333333333333");
        try
        {
            a.Session.Run("level Tamriel");
            RunUntil(relay, a, null, () => a.Output.ToString().Contains("AreaManager.OnJoinedArea"));
            a.Session.Run("reload");
            RunUntil(relay, a, null, () => a.Output.ToString().Contains("[host] level reloaded"));
        }
        finally
        {
            a.Session.Stop();
            relay.Stop();
        }

        var log = a.Output.ToString();
        Assert.Contains("[host] hand-off: connected 1, area 1 Tamriel", log);
        // Not complete before the area is joined again; complete one Update after the join.
        var restore = log[log.IndexOf("[host] BeginRestoreAfterLoad -> 0")..].Split('\n');
        var rejoined = Array.FindIndex(restore, l => l.Contains("Relay: joined area Tamriel"));
        string[] Polls(IEnumerable<string> lines) => [.. lines.Where(l => l.StartsWith("[host] IsRestoreAfterLoadComplete")).Select(l => l[^1..])];
        Assert.All(Polls(restore[..rejoined]), p => Assert.Equal("0", p));
        Assert.Equal(["0", "1"], Polls(restore[rejoined..]));
        Assert.DoesNotContain("Exception", log);
    }

    [Fact]
    public void Reported_cell_actors_become_npc_entities_and_one_already_in_another_area_is_disabled_by_the_server_event()
    {
        var relayLog = new StringWriter();
        var relay = new Relay(relayLog.WriteLine, 1024);
        relay.Start(0);
        var a = Join(relay.Port, "44444444-4444-4444-4444-444444444444");
        var b = Join(relay.Port, "55555555-5555-5555-5555-555555555555");
        try
        {
            a.Session.Run("level Tamriel");
            b.Session.Run("level Oblivion");
            RunUntil(relay, a, b, () => a.Output.ToString().Contains("AreaManager.OnJoinedArea") && b.Output.ToString().Contains("AreaManager.OnJoinedArea"));

            a.Session.Run("discover 7 100 200");
            // The NPC entity is in the discovered cell's scope, so the cell actor sync links it to the reported actor.
            RunUntil(relay, a, b, () => Regex.IsMatch(a.Output.ToString(), @"EntityActorState\.SetEntityActor\(0x[0-9A-F]+, id: \d+, 0x[0-9A-F]+, 256, 0\)"));
            Assert.Matches(@"NPC \d+ made for ref 00000100 in cell 0000000000000007 of area Tamriel", relayLog.ToString());

            b.Session.Run("discover 7 100 200");
            RunUntil(relay, a, b, () => b.Output.ToString().Contains("Npc refId=00000100 lives in another area on the server"));
            Assert.Contains("DisableRef(", b.Output.ToString());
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
