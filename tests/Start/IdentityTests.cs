/*
 * Starts two players, A with a launcher hand-off and B without one, and checks which ids the relay
 * saw.
 */
namespace OblivionMpCSharpMod.Tests.Start;

/// <summary>Who a player is to the relay: the launcher's hand-off file first, else the game folder's Config.json.</summary>
[Collection("Game host")]
public class IdentityTests
{
    [Fact]
    public void The_launchers_ticket_reaches_the_relay_and_without_a_hand_off_the_configured_client_id_does()
    {
        const string LauncherTicket = "77777777-7777-7777-7777-777777777777";
        using var players = new TwoPlayers(clientA: "11111111-1111-1111-1111-111111111111", clientB: "22222222-2222-2222-2222-222222222222",
            launcherA: ("66666666-6666-6666-6666-666666666666", LauncherTicket));
        players.RunUntil(() => players.A.Log.Contains("connected as player") && players.B.Log.Contains("connected as player"));

        Assert.Contains($"with ticket {LauncherTicket}", players.RelayLog);
        Assert.Contains("with ticket 22222222-2222-2222-2222-222222222222", players.RelayLog);
        // A's configured client id never reaches the relay, because the hand-off ticket takes its
        // place.
        Assert.DoesNotContain("11111111-1111-1111-1111-111111111111", players.RelayLog);
    }
}
