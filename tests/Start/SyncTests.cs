/*
 * Checks what one player's game does on reaching the other: each synced component, server-kept
 * lists, load order, level and scaling, a full resend after a game load, interpolated position and
 * equipment. Values are set either in a game with Session.Run "set", or on the relay with
 * Relay.Command. The test then waits until the other game's log prints the component with that
 * value. Entity ids come from relay log lines or are fixed numbers the tests share, such as 5 for
 * A's character and 1 for the world entity.
 */
extern alias relayserver;
using System.Diagnostics;
using System.Text;
using System.Text.RegularExpressions;
using relayserver::RelayServer;

namespace OblivionMpCSharpMod.Tests.Start;

/// <summary>What one player's game does reaching the other's: each synced component, the transform through interpolation, and equipment.</summary>
[Collection("Game host")]
public class SyncTests
{
    [Fact]
    public void A_value_set_in_one_game_reaches_the_other_game_for_each_synced_component()
    {
        using var players = new TwoPlayers();
        players.JoinArea();
        // The server decides which world values the area (A is its master) and A's player entity carry.
        var area = Regex.Match(players.RelayLog, @"area entity (\d+)").Groups[1].Value;
        // Player 1's entity id is parsed from the relay log.
        var player = Regex.Match(players.RelayLog, @"player 1 connected; player entity (\d+)").Groups[1].Value;
        // Time and weather are set on the area entity, and the other three on A's player entity.
        foreach (var (entity, component) in new[] { (area, "TimeComponent.GameHour"), (area, "WeatherComponent.TransitionRatio"),
                     (player, "DialogueComponent.TalkingToRefId"), (player, "DifficultyComponent.Difficulty"), (player, "ScriptPolicyDefaultComponent.Policy") })
            players.Relay.Command($"set {entity} {component} 0");

        (string Set, string Shown)[] values =
        [
            ("VitalsComponent.Hp 55", "VitalsComponent { Hp=55"), ("AppearanceComponent.Sex 1", "AppearanceComponent { Sex=1"),
            ("CharacterIdentityComponent.Class 77", "Class=0000004D"), ("AnimationStateComponent.CharacterStateFlags TorchEquipped", "CharacterStateFlags=TorchEquipped"),
            ("AnimationMovementComponent.ActorRotation 1.5", "ActorRotation=1.5"),
            ("PlayerActivityComponent.InCombat true", "PlayerActivityComponent { InCombat=True"), ("QuiverComponent.ArrowCount 12", "ArrowCount=12"),
            ("ParentCellComponent.X 3", "ParentCellComponent { Kind=None, X=3"), ("TimeComponent.GameHour 13.5", "TimeComponent { GameHour=13.5"),
            ("WeatherComponent.TransitionRatio 0.5", "TransitionRatio=0.5"), ("DialogueComponent.TalkingToRefId 42", "TalkingToRefId=42"),
            ("DifficultyComponent.Difficulty 0.25", "Difficulty=0.25"), ("ScriptPolicyDefaultComponent.Policy 2", "ScriptPolicyDefaultComponent { Policy=2"),
            // A property kept in private storage prints beside the fields; a row the game sets through its own method.
            ("VitalsComponent.IsDead true", "Fatigue=0, IsDead=True }"), ("SkillAttributesComponent.SetAttribute 0 7", "SkillAttributesComponent { _values={ _element0=7 }"),
        ];
        // Every row goes through A's game. Each Shown text must then turn up in B's log.
        foreach (var (set, _) in values)
            players.A.Session.Run($"set {set}");
        players.RunUntil(() => values.All(v => players.B.Log.Contains(v.Shown)));
        // How visible the other player's character is stays local to each game.
        Assert.Matches(@"VisibilityUpdateSystem\.Callback: entity id: \d+ LocalVisibilityComponent \{", players.B.Log);
    }

    [Fact]
    public void The_lists_and_attribute_rows_the_server_keeps_on_a_players_entities_reach_the_other_game()
    {
        using var players = new TwoPlayers();
        players.JoinArea();
        // Without an index, the set reaches the first item, and [2] reaches the third. With _count
        // 3, the middle item stays default, so B shows Stage 30, 0 and 50.
        foreach (var field in new[] { "JournalComponent.Quests._items.Stage 30", "JournalComponent.Quests._items[2].Stage 50", "JournalComponent.Quests._count 3", "WorldStateComponent.Globals._items.Value 1.5",
                     "WorldStateComponent.Globals._count 1", "SpokenTopicsComponent.Topics._count 1" })
            players.Relay.Command($"set 2 {field}");
        // The first slot of each row of A's character's attributes.
        foreach (var row in new[] { "Social", "Skill", "Effects" })
            players.Relay.Command($"set 5 {row}AttributesComponent._values 7");

        string[] shown = ["JournalComponent { Quests=[{ Quest=00000000, Stage=30 }, { Quest=00000000, Stage=0 }, { Quest=00000000, Stage=50 }]", "WorldStateComponent { Globals=[{ Global=00000000, Value=1.5 }]",
            "SpokenTopicsComponent { Topics=[00000000] }", "SocialAttributesComponent { _values={ _element0=7 }", "SkillAttributesComponent { _values={ _element0=7 }",
            "EffectsAttributesComponent { _values={ _element0=7 }"];
        players.RunUntil(() => shown.All(players.B.Log.Contains));
    }

    [Fact]
    public void Each_game_checks_the_servers_load_order_once_against_the_plugin_list_of_its_own_game_folder()
    {
        // Unlike TwoPlayers, each game here runs as its own process. Only the relay runs in this
        // test.
        var relay = new Relay(_ => { }, 1024);
        relay.Start(0);
        // Two hosts started as the README says, each running as the game's executable of its own folder, with its plugin list there.
        var hosts = new[] { ("11111111-aaaa-1111-1111-111111111111", "*Oblivion.esm\n*Mine.esp"), ("22222222-bbbb-2222-2222-222222222222", "*Theirs.esp\n*Oblivion.esm") }
            .Select(host =>
            {
                var dir = Path.Combine(Path.GetTempPath(), "oblivionmp-test-" + Guid.NewGuid());
                // Each folder gets its own Plugins.txt. A lists Oblivion.esm first, and B lists
                // Theirs.esp first.
                File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(dir, "Content", "Dev", "ObvData", "Data")).FullName, "Plugins.txt"), host.Item2);
                // Commands go in through standard input. Standard output is read asynchronously
                // and appended under a lock, because OutputDataReceived runs on another thread.
                var process = Process.Start(new ProcessStartInfo("dotnet", [Path.Combine(AppContext.BaseDirectory, "GameHost.dll"), "--dir", dir,
                    "--port", $"{relay.Port}", "--client-id", host.Item1]) { RedirectStandardInput = true, RedirectStandardOutput = true })!;
                var log = new StringBuilder();
                process.OutputDataReceived += (_, line) => { lock (log) log.AppendLine(line.Data); };
                process.BeginOutputReadLine();
                return (Process: process, Log: log);
            }).ToArray();
        string Log(int host) { lock (hosts[host].Log) return hosts[host].Log.ToString(); }
        void RunUntil(Func<bool> done)
        {
            // This allows up to 3000 polls 20 ms apart, about 60 s. The games frame themselves in
            // their own processes, so only the relay is polled here.
            for (var i = 0; i < 3000 && !done(); i++, Thread.Sleep(20))
                relay.Poll();
            Assert.True(done(), $"A:\n{Log(0)}\nB:\n{Log(1)}");
        }

        try
        {
            foreach (var (process, _) in hosts)
                process.StandardInput.WriteLine("level Tamriel");
            RunUntil(() => Log(0).Contains("Bound the local main character") && Log(1).Contains("Bound the local main character"));
            // The server's load order becomes the one plugin Oblivion.esm, with count 1.
            relay.Command("set 1 LoadOrderComponent.Plugins._items Oblivion.esm");
            relay.Command("set 1 LoadOrderComponent.Plugins._count 1");
            // A's list starts with Oblivion.esm, so it agrees. B's starts with Theirs.esp, so it
            // shows a HUD message.
            RunUntil(() => Log(0).Contains("The plugin order starts with the server's: Oblivion.esm, Mine.esp") && Log(1).Contains("[game] HudControl.ShowMessage(0x"));
            // B reports the difference exactly once, even though it keeps running frames.
            Assert.Single(Log(1).Split('\n'), l => l.Contains("The plugin order differs from the server's. Here: Theirs.esp, Oblivion.esm"));
            Assert.DoesNotContain("[game] HudControl.ShowMessage(0x", Log(0));

            // After quit, the finally block kills any host still running, together with its child
            // processes. The relay is stopped even when an assertion failed.
            foreach (var (process, _) in hosts)
                process.StandardInput.WriteLine("quit");
            RunUntil(() => hosts.All(h => h.Process.HasExited));
        }
        finally
        {
            foreach (var (process, _) in hosts.Where(h => !h.Process.HasExited))
                process.Kill(entireProcessTree: true);
            relay.Stop();
        }
    }

    [Fact]
    public void Each_game_publishes_its_players_level_and_takes_the_sessions_scaling_policy()
    {
        using var players = new TwoPlayers();
        players.JoinArea();
        // Entity 5 is player 1's character and entity 6 is player 2's.
        players.RunUntil(() => players.RelayLog.Contains("LevelComponent of 5 set by player 1") && players.RelayLog.Contains("LevelComponent of 6 set by player 2"));
        // Scaling starts off in both games.
        Assert.True(players.A.Called("Scaling.SetScalingActive", "0"));

        // The server turns scaling on for the session (the world entity).
        players.Relay.Command("set 1 ScalingComponent.Policy 1");
        players.RunUntil(() => players.A.Called("Scaling.SetScalingActive", "1") && players.B.Called("Scaling.SetScalingActive", "1"));
    }

    [Fact]
    public void After_a_game_load_every_networked_component_of_the_main_character_reaches_the_relay_again()
    {
        using var players = new TwoPlayers();
        players.JoinArea();
        players.RunUntil(() => players.RelayLog.Contains("LevelComponent of 5 set by player 1"));
        // Only relay log text after this point counts, so earlier sets made during the join are
        // ignored.
        var before = players.RelayLog.Length;
        players.A.Session.Run("event GameLoadedEvent");
        // Sixteen components, MainCharacterComponent and LevelComponent among them though equal to what the relay holds.
        players.RunUntil(() => Regex.Matches(players.RelayLog[before..], @"(\w+) of 5 set by player 1").Select(m => m.Groups[1].Value).Distinct().Count() == 16);
        // Both are resent although the relay already holds equal values.
        Assert.Contains("MainCharacterComponent of 5 set by player 1", players.RelayLog[before..]);
        Assert.Contains("LevelComponent of 5 set by player 1", players.RelayLog[before..]);
    }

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
            // The check runs before each frame. It sees frames 1 and 2 and runs a frame each time,
            // then sees 3 and stops. That gives exactly two frames per step.
            players.RunUntil(() => ++frames > 2);
        }

        players.RunUntil(() => players.B.Log.Contains("TransformComponent shown { Position=<300, 0, 0>"));
        var shown = players.B.Log.Split('\n').Where(l => l.Contains("TransformComponent shown { Position=<"))
            .Select(l => float.Parse(l.Split("Position=<")[1].Split(',')[0], System.Globalization.CultureInfo.InvariantCulture)).ToList();
        // The list equals itself in sorted order, so the shown x never goes backwards.
        Assert.Equal(shown.Order(), shown);
        // Between the positions A sent, not only the positions themselves.
        Assert.Contains(shown, x => x % 50 != 0);
    }

    [Fact]
    public void A_poison_applied_in_either_game_reaches_the_other_players_equipment()
    {
        using var players = new TwoPlayers();
        players.JoinArea();
        // 43981 is 0xABCD, which B's log prints as 0000ABCD.
        players.A.Session.Run("set LocalEquipmentComponent.CurrentPoison 43981");
        // An item A wears, added to the list the game holds in place.
        players.A.Session.Run("set LocalEquipmentComponent._items.Add FormId=4660 Count=1 Worn=1");
        players.B.Session.Run("set LocalEquipmentComponent.CurrentPoison 4660");
        // The check covers both directions: B sees A's item and poison, and A sees B's poison
        // 00001234.
        players.RunUntil(() => players.B.Log.Contains("EquipmentComponent { Items=[{ FormId=00001234, Count=1, Worn=1") && players.B.Log.Contains("CurrentPoison=0000ABCD }") &&
                               players.A.Log.Contains("CurrentPoison=00001234 }"));
    }
}
