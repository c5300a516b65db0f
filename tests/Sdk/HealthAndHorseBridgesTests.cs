/*
 * Runs two game hosts through a relay to check how health and horse events raised in A's game are
 * handled. When the characters involved map to entities there, the event is networked to B. When
 * they do not, A drops it and logs why. Each step waits on log text with RunUntil.
 */
using System.Text.RegularExpressions;
using OblivionMpCSharpMod.Tests.Start;

namespace OblivionMpCSharpMod.Tests.Sdk;

/// <summary>J49 and J50: the health and horse bridges, from one game through the relay to the other player.</summary>
[Collection("Game host")]
public class HealthAndHorseBridgesTests
{
    [Fact]
    public void A_hit_on_the_other_players_character_reaches_the_other_player_and_one_from_no_character_is_dropped()
    {
        using var players = new TwoPlayers();
        players.JoinArea();
        players.MeetInCell();

        // A's player (pawn 0x1000) hits B's character, which A's game shows as pawn 0x2010.
        players.A.Session.Run("event HealthChangedEvent Victim=8208 Source=4096 Amount=-5 @4096");
        // Waits until B logs the networked health change as coming from player 1.
        players.RunUntil(() => players.B.Log.Contains("Networked OblivionMP.SDK.Common.Events.HealthChangedEvent from player 1"));

        // Source 2457 has no character in A's game, so A drops the change instead of sending it.
        players.A.Session.Run("event HealthChangedEvent Victim=8208 Source=2457 Amount=-5 @4096");
        players.RunUntil(() => players.A.Log.Contains("Health change -5 to 8208 dropped: source 2457 has no character here"));
    }

    [Fact]
    public void Mounting_an_npc_horse_reaches_the_other_player_and_a_horse_with_no_npc_entity_is_dropped()
    {
        using var players = new TwoPlayers();
        players.JoinArea();
        // The horse's pawn is not known beforehand. It is read back from the log line A writes
        // after this discovery.
        players.A.Session.Run("discover 1 5000 6000");
        players.RunUntil(() => players.A.Log.Contains(", 20480, 0)"));
        // Takes the hex group after "id: n," on the SetEntityActor line whose next value is 20480,
        // then parses it in base 16. The mount event below then names the pawn A's game was given.
        var horse = Convert.ToInt64(Regex.Match(players.A.Log, @"SetEntityActor\(0x[0-9A-F]+, id: \d+, 0x([0-9A-F]+), 20480, 0\)").Groups[1].Value, 16);

        players.A.Session.Run($"event HorseMountRequestedEvent Rider=4096 Horse={horse} @4096");
        players.RunUntil(() => players.B.Log.Contains("Networked OblivionMP.SDK.Common.Events.HorseMountRequestedEvent from player 1"));

        // Horse 2457 has no npc entity in A's game, so the dismount is dropped in A.
        players.A.Session.Run("event HorseDismountedEvent Rider=4096 Horse=2457 @4096");
        players.RunUntil(() => players.A.Log.Contains("left horse 2457 has no npc entity here, the event is dropped"));
    }
}
