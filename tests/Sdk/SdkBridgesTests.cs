/*
 * Drives two game hosts through the SDK's bridges and checks what each game and the relay log. A
 * helper joins both players to the area and waits until A's ref-id lookup maps the server's ref to
 * the runtime ref A's game spawned for it, so most tests start from that mapping. Input goes in on
 * A's side through session commands or through reflection on running SDK services. The tests then
 * poll until B's log or the relay log shows the outcome, and assert on the exact log text.
 */
using System.Text.RegularExpressions;
using OblivionMpCSharpMod.Tests.Start;

namespace OblivionMpCSharpMod.Tests.Sdk;

/// <summary>The SDK's ref-id lookup, its item, lock and ref-state bridges and rider seating, between two game hosts.</summary>
[Collection("Game host")]
public class SdkBridgesTests
{
    /// <summary>
    /// The server's ref id for the NPC. It goes into the discover command in hex, and the logs
    /// print it either as eight hex digits or in decimal, depending on the message.
    /// </summary>
    private const uint ServerRef = 0xFF000123;

    /// <summary>The game's first runtime ref: the actor it spawns for the server's NPC of <see cref="ServerRef"/>.</summary>
    private const uint SpawnedRef = 0xFF000800;

    /// <summary>Both players in the area, and the server's NPC of a runtime ref spawned in A's game.</summary>
    private static TwoPlayers WithSpawnedNpc()
    {
        var players = new TwoPlayers();
        players.JoinArea();
        players.A.Session.Run($"discover 7 {ServerRef:X} 14");
        var lookup = players.A.SdkService("RefIdLookup");
        // Call returns a boxed object, so the static Equals compares the boxed values, whereas ==
        // on two objects would compare references. Polling stops once A's lookup has mapped the
        // spawn.
        players.RunUntil(() => Equals(lookup.Call("LocalRefIdOf", ServerRef), SpawnedRef));
        return players;
    }

    [Fact]
    public void A_runtime_ref_the_game_spawned_for_a_server_entity_is_known_by_the_servers_ref_id_and_one_without_an_entity_is_not()
    {
        using var players = WithSpawnedNpc();
        var lookup = players.A.SdkService("RefIdLookup");
        // Reflection writes the out argument back into this array, so args[1] holds the found
        // server ref after the call.
        object?[] args = [SpawnedRef, null];
        Assert.True((bool)lookup.Call("TryGetServerRefId", args)!);
        Assert.Equal(ServerRef, args[1]);

        // Another runtime ref names nothing on the server; a ref of a plugin is the same in every game.
        Assert.False((bool)lookup.Call("TryGetServerRefId", [0xFF000999u, null])!);
        args = [0x100u, null];
        Assert.True((bool)lookup.Call("TryGetServerRefId", args)!);
        // The plugin ref comes back as itself: 0x100 in, 0x100 out.
        Assert.Equal(0x100u, args[1]);
    }

    [Fact]
    public void A_presence_change_a_sequence_and_script_variables_reach_the_other_player_under_the_servers_ref_id_in_one_poll()
    {
        using var players = WithSpawnedNpc();
        var a = players.A;
        // This ref has no server entity, so it must raise no server request; the check for "on
        // FF000999" below confirms that.
        a.Session.Run($"event PresenceChangeRequestedEvent RefId={0xFF000999u} Flag=Disabled Value=1");
        a.Session.Run($"event PresenceChangeRequestedEvent RefId={SpawnedRef} Flag=Disabled Value=1");
        a.Session.Run($"event SequenceChangeRequestedEvent RefId={SpawnedRef} LastFinished=idle");
        a.Session.Run($"event ScriptVariablesChangeRequestedEvent RefId={SpawnedRef} RollIndex=3 Count=2 Variables[0].Index=1 Variables[0].Value=2.5 Variables[1].Index=4 Variables[1].Value=-1");

        // The script variables event goes in last, so the wait ends only after B has handled it;
        // the checks below then look for the earlier ones in the same logs.
        players.RunUntil(() => players.B.Log.Contains("Events.ScriptVariablesChangeEvent from player 1: 1 handler(s) ran"));
        // A's log prints the ref as eight hex digits, while B's event dumps below interpolate
        // ServerRef in decimal; each expected string follows the format of its log.
        Assert.Contains($"Asking the server to set Disabled True on {ServerRef:X8}", a.Log);
        Assert.Contains($"Asking the server to record sequence 'idle' on {ServerRef:X8}", a.Log);
        Assert.DoesNotContain("on FF000999", a.Log);
        Assert.Contains("Events.PresenceChangeEvent from player 1: 1 handler(s) ran", players.B.Log);
        Assert.Contains($"Events.SequenceChangeEvent from player 1: 1 handler(s) ran, {{ RefId={ServerRef}, Sequence=idle }}", players.B.Log);
        // The doubled braces are escapes in the interpolated string and stand for the literal
        // braces of the logged record.
        Assert.Contains($"{{ RefId={ServerRef}, Script=00000000, Variables={{ Variables=[{{ Index=1, Value=2.5 }}, {{ Index=4, Value=-1 }}], RollIndex=3 }} }}", players.B.Log);
        Assert.DoesNotContain("Exception", players.B.Log);
    }

    [Fact]
    public void A_lockpick_in_one_game_claims_the_lock_for_the_other_player_to_hear()
    {
        using var players = WithSpawnedNpc();
        players.A.Session.Run($"event LockpickRequestedEvent RefId={SpawnedRef}");
        players.RunUntil(() => players.B.Log.Contains("Networked OblivionMP.SDK.Common.Events.LockpickClaimEvent from player"));
        // A sends the pick under the server's ref, not the runtime ref it raised it on.
        Assert.Contains($"Asking the server to pick {ServerRef:X8}", players.A.Log);
        Assert.Contains("raised LockpickClaimEvent: accepted, delivered to 1 player(s)", players.RelayLog);
    }

    [Fact]
    public void A_lock_claimed_by_someone_else_shows_the_notice_and_one_the_server_does_not_settle_is_picked_on_the_local_ref()
    {
        using var players = WithSpawnedNpc();
        var bridge = players.A.SdkService("LockEventsBridge");
        var claim = Activator.CreateInstance(players.A.Mod.Type("OblivionMP.SDK.Common.Events.LockpickClaimEvent"))!;
        claim.GetType().GetField("RefId")!.SetValue(claim, ServerRef);
        var reject = players.A.Mod.Type("OblivionMP.SDK.Common.Events.LockpickReject");
        // The context is built from the type of OnLockpickClaimRejected's third parameter, so the
        // test follows that signature. The values true, null and "server" go to its constructor as
        // they stand.
        var context = Activator.CreateInstance(bridge.GetType().GetMethod("OnLockpickClaimRejected")!.GetParameters()[2].ParameterType, true, null, "server")!;

        bridge.Call("OnLockpickClaimRejected", claim, Enum.Parse(reject, "LockpickSomeoneElse"), context);
        // With LockpickSomeoneElse, the bridge logs the localised notice text in quotes and does
        // not tell the game to accept the pick.
        Assert.Contains($"\"{players.A.Text("LockpickSomeoneElse")}\"", players.A.Log);
        Assert.DoesNotContain("event LockpickAcceptedEvent", players.A.Log);

        bridge.Call("OnLockpickClaimRejected", claim, Enum.Parse(reject, "NotServerAuthored"), context);
        // With NotServerAuthored, the game is told to accept the pick on SpawnedRef, the local
        // ref, even though the claim carried ServerRef.
        Assert.Contains($"[game] event LockpickAcceptedEvent {{ RefId={SpawnedRef} }}", players.A.Log);
    }

    [Fact]
    public void An_item_dropped_in_one_game_is_asked_of_the_server_with_its_place_and_the_other_player_hears_it()
    {
        using var players = new TwoPlayers();
        players.JoinArea();
        players.A.Session.Run("event ItemTransferRequestedEvent Cause=Drop FromKind=LocalPlayer ToKind=Nobody BaseId=2580 Count=2 IsExterior=1 CellX=3 CellY=-2");
        players.RunUntil(() => players.B.Log.Contains("Networked OblivionMP.SDK.Common.Events.ItemTransferEvent from player"));
        // A's request names the cause and the count of 2 before the item.
        Assert.Contains("Asking the server for Drop of 2 of ", players.A.Log);
        Assert.Contains("raised ItemTransferEvent: accepted, delivered to 1 player(s)", players.RelayLog);
    }

    [Fact]
    public void A_player_already_riding_a_horse_is_seated_on_it_when_their_character_arrives_in_the_other_game()
    {
        using var players = new TwoPlayers();
        var (a, b) = (players.A, players.B);
        b.Session.Run("level Tamriel");
        players.RunUntil(() => b.Log.Contains("Bound the local main character"));
        b.Session.Run($"discover 7 {ServerRef:X} 14");
        players.RunUntil(() => players.RelayLog.Contains($"made for ref {ServerRef:X8}"));
        // The relay's entity id of the NPC that B's game made for ServerRef serves as the horse,
        // and B's player number from B's log serves as the rider.
        var horse = Regex.Match(players.RelayLog, @"NPC (\d+) made for ref").Groups[1].Value;
        var rider = Regex.Match(b.Log, @"connected as player (\d+)").Groups[1].Value;
        // The relay sets the rider before A enters the level, so A's game has to seat B's
        // character while spawning it.
        players.Relay.Command($"set {horse} RiddenByComponent.Rider {rider}");

        // Both stand in exterior cell 0,0, so A's game spawns B's character, its first actor (0x2010), as it arrives.
        b.Session.Run("set ParentCellComponent.Kind Exterior");
        a.Session.Run("set ParentCellComponent.Kind Exterior");
        a.Session.Run("level Tamriel");
        players.RunUntil(() => a.Log.Contains("[game] event DockEvent { DockingActor="));
        // The dock event prints the actor in decimal.
        Assert.Contains("DockingActor=8208, DockTarget=", a.Log);
        Assert.Contains("SitSleepState=SittingOnFurnitureToEat", a.Log);
    }
}
