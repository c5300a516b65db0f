namespace OblivionMpCSharpMod.Tests.Start;

/// <summary>Cells between two players: the local cell asks the relay for the active cells around it.</summary>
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
}
