using System.Text.RegularExpressions;

namespace OblivionMpCSharpMod.Tests.Start;

/// <summary>Two game hosts and the relay stand-in on loopback, as two players run them.</summary>
[Collection("Game host")]
public class TwoPlayersTests
{
    [Fact]
    public void Players_connect_and_join_one_area_with_their_main_characters_bound()
    {
        using var players = new TwoPlayers();
        players.RunUntil(() => players.A.Log.Contains("connected as player") && players.B.Log.Contains("connected as player"));
        players.JoinArea();
        Assert.Contains("Bound the local main character to pawn 1000", players.B.Log);
        Assert.Contains("AreaManager.OnJoinedArea", players.B.Log);
        // The pawn to network id table reaches the game once the main character is bound.
        Assert.Matches(@"NetworkIdRegistry\.Update\(0x[0-9A-F]+, &\{ Pawn=4096, NetId=", players.A.Log);

        // The game gives B's player a new actor: the main character is bound to it.
        players.B.Session.Run("pawn");
        players.RunUntil(() => players.B.Log.Contains("Syncing local main character pawn. Area: Tamriel, Pawn: 8208, MainEntityPawn: 4096") &&
                               Regex.IsMatch(players.B.Log, @"EntityActorState\.SetEntityActor\(0x[0-9A-F]+, id: \d+, 0x2010, 20, 0\)"));
        Assert.DoesNotContain("Exception", players.A.Log + players.B.Log);
    }

    [Fact]
    public void Each_level_reload_hands_over_connected_and_area_and_the_restore_completes_one_update_after_the_area_is_joined_again()
    {
        string log;
        using (var players = new TwoPlayers())
        {
            players.A.Session.Run("level Tamriel");
            players.RunUntil(() => players.A.Log.Contains("AreaManager.OnJoinedArea"));
            // A second reload of the session waits as the first did.
            for (var reload = 1; reload <= 2; reload++)
            {
                players.A.Session.Run("reload");
                players.RunUntil(() => players.A.Log.Split("[host] level reloaded").Length > reload, answered: true);
            }

            log = players.A.Log;
        }

        Assert.Contains("[host] hand-off: connected 1, area 1 Tamriel", log);
        // Not complete before the area is joined again; complete one Update after the join.
        foreach (var begin in log.Split("[host] BeginRestoreAfterLoad -> 0")[1..])
        {
            var restore = begin[..begin.IndexOf("[host] level reloaded")].Split('\n');
            var rejoined = Array.FindIndex(restore, l => l.Contains("Relay: joined area Tamriel"));
            string[] Polls(IEnumerable<string> lines) => [.. lines.Where(l => l.StartsWith("[host] IsRestoreAfterLoadComplete")).Select(l => l.TrimEnd()[^1..])];
            Assert.All(Polls(restore[..rejoined]), p => Assert.Equal("0", p));
            Assert.Equal(["0", "1"], Polls(restore[rejoined..]));
        }

        Assert.DoesNotContain("Exception", log);
    }

    [Fact]
    public void Reported_cell_actors_become_npc_entities_and_one_already_in_another_area_is_disabled_by_the_server_event()
    {
        using var players = new TwoPlayers("44444444-4444-4444-4444-444444444444", "55555555-5555-5555-5555-555555555555");
        var (a, b) = (players.A, players.B);
        a.Session.Run("level Tamriel");
        b.Session.Run("level Oblivion");
        players.RunUntil(() => a.Log.Contains("AreaManager.OnJoinedArea") && b.Log.Contains("AreaManager.OnJoinedArea"));

        a.Session.Run("discover 7 100 200");
        // The NPC entity is in the discovered cell's scope, so the cell actor sync links it to the reported actor.
        players.RunUntil(() => Regex.IsMatch(a.Log, @"EntityActorState\.SetEntityActor\(0x[0-9A-F]+, id: \d+, 0x[0-9A-F]+, 256, 0\)"));
        Assert.Matches(@"NPC \d+ made for ref 00000100 in cell 0000000000000007 of area Tamriel", players.RelayLog);

        b.Session.Run("discover 7 100 200");
        players.RunUntil(() => b.Log.Contains("Npc refId=00000100 lives in another area on the server"));
        Assert.Contains("DisableRef(", b.Log);
        Assert.DoesNotContain("Exception", a.Log + b.Log);
    }
}
