using OblivionMpCSharpMod.Tests.Start;

namespace OblivionMpCSharpMod.Tests.Sdk;

/// <summary>J48: the door events bridge asks the server, through the relay, to move a door the player set off.</summary>
[Collection("Game host")]
public class DoorEventsBridgeTests
{
    [Fact]
    public void A_door_the_player_opens_is_asked_of_the_server_and_one_another_ref_opens_is_left_to_its_owner()
    {
        using var players = new TwoPlayers();
        players.JoinArea();

        // Door 0001ADB0 opened by ref 00001234, which no entity of A's holds, then by A's player (ref 0x14).
        players.A.Session.Run("event DoorTransitionRequestedEvent RefId=110000 ActivatorRefId=4660 Transition=1");
        players.A.Session.Run("event DoorTransitionRequestedEvent RefId=110000 ActivatorRefId=20 Transition=1");
        players.RunUntil(() => players.B.Log.Contains("Networked OblivionMP.SDK.Common.Events.DoorTransitionEvent from player"));

        Assert.Contains("Door 0001ADB0 1 by 00001234 is not ours to report", players.A.Log);
        Assert.Contains("Asking the server to 1 door 0001ADB0 (Door)", players.A.Log);
        Assert.Single(players.RelayLog.Split('\n'), l => l.Contains("raised DoorTransitionEvent: accepted"));
    }
}
