namespace OblivionMpCSharpMod.Tests.Start;

/// <summary>What one player's game does reaching the other's: the transform through interpolation, and equipment.</summary>
[Collection("Game host")]
public class SyncTests
{
    [Fact]
    public void The_other_players_shown_position_moves_smoothly_toward_the_new_one()
    {
        using var players = new TwoPlayers();
        players.JoinArea();
        // A walks along x in steps of 50, one a frame or two; B's game shows where its interpolation has got to.
        for (var x = 50; x <= 300; x += 50)
        {
            players.A.Session.Run($"set TransformComponent.Position {x},0,0");
            var frames = 0;
            players.RunUntil(() => ++frames > 2);
        }

        players.RunUntil(() => players.B.Log.Contains("TransformComponent shown { Position=<300, 0, 0>"));
        var shown = players.B.Log.Split('\n').Where(l => l.Contains("TransformComponent shown { Position=<"))
            .Select(l => float.Parse(l.Split("Position=<")[1].Split(',')[0], System.Globalization.CultureInfo.InvariantCulture)).ToList();
        Assert.Equal(shown.Order(), shown);
        // Between the positions A sent, not only the positions themselves.
        Assert.Contains(shown, x => x % 50 != 0);
    }

    [Fact]
    public void A_poison_applied_in_either_game_reaches_the_other_players_equipment()
    {
        using var players = new TwoPlayers();
        players.JoinArea();
        players.A.Session.Run("set LocalEquipmentComponent.CurrentPoison 43981");
        players.B.Session.Run("set LocalEquipmentComponent.CurrentPoison 4660");
        players.RunUntil(() => players.B.Log.Contains("EquipmentComponent { Items=") && players.B.Log.Contains("CurrentPoison=0000ABCD }") &&
                               players.A.Log.Contains("CurrentPoison=00001234 }"));
    }
}
