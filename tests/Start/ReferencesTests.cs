/*
 * Tests what the server holds between two players by driving A's game and the relay with commands
 * and polling the three logs. Entities made or set on the relay must show in both games. Actions
 * in A's game, such as summons, made forms and door results, must reach the relay in its decoded
 * form, and the relay's printed entity ids are captured with regular expressions for later
 * commands and checks.
 */
using System.Text.RegularExpressions;

namespace OblivionMpCSharpMod.Tests.Start;

/// <summary>
/// What the server holds for the world between two players: summons, the forms a player made,
/// containers, dropped items, and what NPCs did at load doors.
/// </summary>
[Collection("Game host")]
public class ReferencesTests
{
    [Fact]
    public void A_summon_started_in_one_game_is_held_by_the_server_kept_by_its_summoner_shown_in_the_other_game_and_let_go_at_its_end()
    {
        using var players = new TwoPlayers();
        players.JoinArea();
        // A stands in the exterior cell 0,0, which its game has discovered.
        players.A.Session.Run("set ParentCellComponent.Kind Exterior");
        // By the relay's printed cell format, 1 << 56 is the id 0100000000000000: kind 01, x 0, y
        // 0, which is exterior cell 0,0.
        players.A.Session.Run($"discover {1UL << 56} 5000 6000");
        players.RunUntil(() => players.RelayLog.Contains("ParentCellComponent of 5 set by player 1") && players.RelayLog.Contains("MarkCellDiscovered"));

        // A's player (ref 14) summons the creature ABCD.
        players.A.Session.Run("take Summon.TakeRequest MasterRefId=20 SummonRefId=4278192128 Request.RequestId=1 Request.BaseId=43981 Request.Duration=30");
        players.RunUntil(() => players.A.Called("Summon.ApplyPlayerSummonAggression", "LocalPlayer") &&
                               players.B.Log.Contains(", 43981, 1, <0, 0, 0>, 0, 0)"));
        // The relay's entity id of the summon, matched below against the take-back and the
        // deletion.
        var summon = Regex.Match(players.RelayLog, @"ServerSummon (\d+) made for request 1 of player 1, ref FF000001").Groups[1].Value;
        Assert.True(players.A.Called("EntityActorState.KeepActorOnDelete", "4278190081"));

        // A leaves the area and comes back: the summon's entity is deleted and made again, and takes its kept actor back.
        players.A.Session.Run("endlevel");
        players.A.Session.Run("level Tamriel");
        players.RunUntil(() => players.A.Log.Contains($"Entity NetworkId {{ RawValue = {summon} }} took back its kept actor refId=FF000800"));
        // Exactly one spawn call for base 43981 means the return reused the kept actor and spawned
        // no new one.
        Assert.Single(Regex.Matches(players.A.Log, @"StartSpawnEntityActor\(.*, 43981, "));
        Assert.DoesNotContain("refId=00000000", players.A.Log);

        players.A.Session.Run("take Summon.TakeEnded 1");
        // Ending the summon deletes it on the relay and makes A's game forget the kept actor.
        players.RunUntil(() => players.RelayLog.Contains($"ServerSummon {summon} deleted") && players.A.Called("EntityActorState.ForgetKeptActor", "4278190081"));
    }

    [Fact]
    public void The_potions_spells_and_enchanted_items_one_player_made_are_made_in_the_other_game_too()
    {
        using var players = new TwoPlayers();
        players.JoinArea();
        // With "Spell" and 4278190081, the format gives
        // "LocalPlayerCharacterSpellFormSyncSystem.ReadLocalPlayerForms LocalSpellFormEntry
        // LocalFormId=4278190081".
        const string Forms = "LocalPlayerCharacter{0}FormSyncSystem.ReadLocalPlayerForms Local{0}FormEntry LocalFormId={1}";
        players.A.Session.Run("add " + string.Format(Forms, "Spell", 4278190081) + " MagickaCost=12 EffectCount=1");
        // The effect row goes into the same read as the spell, matching its EffectCount of 1.
        players.A.Session.Run("add LocalPlayerCharacterSpellFormSyncSystem.ReadLocalPlayerForms MagicEffectEntry EffectCode=7 Magnitude=5");
        players.A.Session.Run("add " + string.Format(Forms, "Alchemy", 4278190082) + " Value=40");
        players.A.Session.Run("add " + string.Format(Forms, "EnchantedItem", 4278190083) + " MaxCharge=500");

        players.RunUntil(() => players.B.Log.Contains("SpellFormComponent { MagickaCost=12, SpellType=0, Flags=0, Effects=[{ EffectCode=7, Magnitude=5") &&
                               players.B.Log.Contains("[game] SpellFormMaterializationSystem: made form FF0008") &&
                               players.B.Log.Contains("[game] AlchemyFormMaterializationSystem: made form FF0008") &&
                               players.B.Log.Contains("[game] EnchantedItemFormMaterializationSystem: made form FF0008"));
        // There is one relay line per form kind, three in all.
        Assert.Equal(3, Regex.Matches(players.RelayLog, @"player 1 made (Spell|Alchemy|EnchantedItem)Form").Count);

        // A save load in B's game resets its session: the forms it made are forgotten and made again.
        players.B.Session.Run("reload");
        // Two spell-form lines in B's log means the form was made once before the reload and once
        // after it.
        players.RunUntil(() => players.B.Log.Contains("TES session reset: forgot the form IDs of 3 dynamic form entities") &&
                               Regex.Matches(players.B.Log, @"\[game\] SpellFormMaterializationSystem: made form").Count == 2);
    }

    [Fact]
    public void What_the_server_puts_in_a_container_is_what_each_game_holds_in_it()
    {
        using var players = new TwoPlayers();
        players.JoinArea();
        players.Relay.Command("make Container Tamriel 7000");
        var container = Regex.Match(players.RelayLog, @"Container (\d+) made").Groups[1].Value;
        // Three of the form ABC, the container's first item.
        foreach (var field in new[] { "Items._items.FormId.FormId 2748", "Items._items.Count 3", "Items._count 1" })
            players.Relay.Command($"set {container} ContainerItemsComponent.{field}");

        const string Held = "LocalContainerItemsComponent { _items=[{ FormId=2748, Count=3";
        players.RunUntil(() => players.A.Log.Contains(Held) && players.B.Log.Contains(Held));
    }

    [Fact]
    public void What_the_server_sets_on_a_door_and_a_flora_each_game_shows_on_them()
    {
        using var players = new TwoPlayers();
        players.JoinArea();
        players.Relay.Command("make Door Tamriel 7100");
        players.Relay.Command("make Flora Tamriel 7200");
        var door = Regex.Match(players.RelayLog, @"Door (\d+) made").Groups[1].Value;
        var flora = Regex.Match(players.RelayLog, @"Flora (\d+) made").Groups[1].Value;
        foreach (var field in new[] { "LockComponent.Level 50", "LockComponent._isLocked 1", "DoorwayComponent._isOpen 1", "SequenceComponent.LastFinished opened", "LinkedPathPointsComponent.State 1" })
            players.Relay.Command($"set {door} {field}");
        players.Relay.Command($"set {flora} FloraComponent._isHarvested 1");

        // Each game logs the fields under their property names, so _isLocked shows as
        // IsLocked=True.
        string[] shown = ["LockComponent { Level=50, IsLocked=True }", "DoorwayComponent { IsOpen=True", "SequenceComponent { LastFinished=opened", "LinkedPathPointsComponent { State=", "FloraComponent { IsHarvested=True"];
        players.RunUntil(() => shown.All(players.A.Log.Contains) && shown.All(players.B.Log.Contains));
    }

    [Fact]
    public void A_dropped_items_poison_made_by_one_player_is_that_games_own_form_in_each_game()
    {
        using var players = new TwoPlayers();
        players.JoinArea();
        players.A.Session.Run("add LocalPlayerCharacterAlchemyFormSyncSystem.ReadLocalPlayerForms LocalAlchemyFormEntry LocalFormId=4278190082 Name=Elixir");
        players.RunUntil(() => players.B.Log.Contains("AlchemyFormMaterializationSystem: made form FF000800"));
        Assert.Contains("AlchemyFormComponent { Value=0, Weight=0, Flags=0, Name=Elixir,", players.B.Log);
        // The relay's network id of A's form, which the server uses to refer to it.
        var poison = Regex.Match(players.RelayLog, @"player 1 made AlchemyForm (\d+)").Groups[1].Value;

        // The server lays down an item poisoned with it.
        players.Relay.Command("make DroppedItem Tamriel FF000010");
        var item = Regex.Match(players.RelayLog, @"DroppedItem (\d+) made").Groups[1].Value;
        // The poison is set by the form entity's network id, not by either game's form id.
        players.Relay.Command($"set {item} DroppedItemExtraDataComponent.Poison.FormEntityNetId {poison}");
        // A shows its own local form id, 4278190082, and B shows the form it made, FF000800,
        // interpolated in decimal as the log prints it.
        players.RunUntil(() => players.A.Log.Contains("LocalDroppedItemExtraDataComponent { Poison=4278190082 }") &&
                               players.B.Log.Contains($"LocalDroppedItemExtraDataComponent {{ Poison={0xFF000800} }}"));
    }

    [Fact]
    public void What_npcs_did_at_load_doors_reaches_the_server_as_it_decodes_it()
    {
        using var players = new TwoPlayers();
        players.JoinArea();
        // RefIds go in as decimal and the relay prints them in hex: 20480 is 00005000, and 20481
        // and 20482 follow it.
        players.A.Session.Run("take NpcSimulation.TakeDoorResult RefId=20480 Kind=FollowedLocalPlayer");
        // After the area, the relay prints the destination cell as kind 01, x 00000003 and y
        // FFFFFFFC, which is the two's complement of -4.
        players.A.Session.Run("take NpcSimulation.TakeDoorResult RefId=20481 Kind=LeftOnOwn Destination.AreaId=Anvil Destination.IsExterior=1 Destination.CellX=3 Destination.CellY=-4");
        players.A.Session.Run("take NpcSimulation.TakeDoorResult RefId=20482 Kind=StayedBehind");
        players.RunUntil(() => players.RelayLog.Contains("player 1 -> server: NpcFollowedThroughDoor ref 00005000") &&
                               players.RelayLog.Contains("player 1 -> server: NpcLeftThroughDoor ref 00005001 to cell Anvil/0100000003FFFFFC") &&
                               players.RelayLog.Contains("player 1 -> server: NpcStayedBehind ref 00005002"));
    }
}
