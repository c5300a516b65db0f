namespace OblivionMpCSharpMod.Tests.Start;

/// <summary>
/// Cells between two players: the local cell asks the relay for the active cells around it; the
/// NPCs of a cell are simulated by the master's game and driven by the network in the other.
/// </summary>
[Collection("Game host")]
public class CellsTests
{
    [Fact]
    public void The_local_players_exterior_cell_asks_the_relay_for_the_three_by_three_cells_around_it()
    {
        using var players = new TwoPlayers();
        players.JoinArea();
        players.A.Session.Run("set ParentCellComponent.Kind Exterior");
        players.A.Session.Run("set ParentCellComponent.X 3");
        players.A.Session.Run("set ParentCellComponent.Y 4");
        players.RunUntil(() => players.RelayLog.Contains("player 1 active cells ["));

        // Exterior cell ids as the relay prints them: kind, then x and y.
        var cells = players.RelayLog.Split('\n').First(l => l.StartsWith("player 1 active cells [")).Split('[')[1].TrimEnd(']', '\r').Split(", ");
        Assert.Equal(9, cells.Length);
        Assert.Contains("0100000003000004", cells);
        Assert.Contains("0100000002000003", cells);
        Assert.Contains("0100000004000005", cells);
    }

    [Fact]
    public void The_masters_game_simulates_the_cells_npc_the_other_follows_the_network_and_a_rotation_swaps_them()
    {
        using var players = new TwoPlayers();
        players.JoinArea();
        players.A.Session.Run("discover 1 5000 6000");
        players.B.Session.Run("discover 1 5000 6000");
        players.RunUntil(() => players.A.Log.Contains("Npc refId=00005000 is simulated here now") && SimulatesNpc(players.B, 0));
        // The relay decodes the report at the code the manifest's offset gives it.
        Assert.Contains("player 1 -> server: DiscoveredCellActors cell Tamriel/0000000000000001: ref 00005000 base 00006000 at <0, 0, 0> rot 0", players.RelayLog);

        players.A.Session.Run("key NUM_SIX");
        players.RunUntil(() => players.B.Log.Contains("Npc refId=00005000 is simulated here now") && SimulatesNpc(players.A, 0));
    }

    [Fact]
    public void A_value_set_on_a_reference_in_its_simulators_game_reaches_the_other_game()
    {
        using var players = new TwoPlayers();
        players.JoinArea();
        players.A.Session.Run("discover 1 5000 6000");
        players.B.Session.Run("discover 1 5000 6000");
        players.RunUntil(() => SimulatesNpc(players.B, 0));
        players.A.Session.Run("set ScriptVariablesComponent.RollIndex 3 @5000");
        players.A.Session.Run("set TransformComponent.Position 7,8,9 @5000");
        players.A.Session.Run("set AiStateComponent.Seq 4 @5000");
        // The server decides the reference's script policy; both games take it as an override.
        players.Relay.Command("set 8 ScriptPolicyComponent.Policy 2");
        players.RunUntil(() => players.B.Log.Contains("ScriptVariablesComponent { Script=00000000, RollIndex=3") &&
                               players.B.Log.Contains("entity id: 8 TransformComponent { Position=<7, 8, 9>") &&
                               players.B.Log.Contains("AiStateComponent { Seq=4") &&
                               players.B.Log.Contains("ScriptPolicySyncSystem.SetOverrides(") && players.B.Log.Contains("&{ RefId=20480, Policy=2 }"));

        // A script disables the reference in the simulator's game: the other game lets go of its copy.
        players.A.Session.Run("set PresenceComponent.Flags Disabled @5000");
        players.RunUntil(() => players.B.Log.Contains("is disabled, let go of its actor") && players.B.Called("EntityActorState.DisableRef", "20480"));
    }

    /// <summary>The game was last told to run (1) or follow the network (0) for the NPC's actor.</summary>
    private static bool SimulatesNpc(Player player, int mode) =>
        player.Log.Split('\n').LastOrDefault(l => l.StartsWith("[game] NpcSimulation.SetMode(")) is { } last && last.TrimEnd().EndsWith($", {mode})");
}
