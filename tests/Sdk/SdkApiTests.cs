/*
 * Calls the SDK's services through reflection, as a mod loaded in a game host would, and checks
 * what reaches the game, the relay and the other player's game. Each test starts two players,
 * resolves services from the mod's container with the Sdk helpers, and asserts on recorded native
 * calls or on log lines. Where an effect crosses frames or the relay, the test waits with
 * RunUntil. The topics are key binds, players, markers, level sync, UI messages, character creator
 * menus and the obsolete static facade.
 */
using OblivionMpCSharpMod.Tests.Start;

namespace OblivionMpCSharpMod.Tests.Sdk;

/// <summary>The SDK's APIs as a mod calls them, with the SDK loaded by the mod loader of a game host.</summary>
[Collection("Game host")]
public class SdkApiTests
{
    /// <summary>
    /// A static class whose methods take a character as their first argument, called below on the
    /// local and on the other player's character.
    /// </summary>
    private const string Extensions = "OblivionMP.SDK.Archetypes.Extensions.MainCharacterExtensions";

    [Fact]
    public void A_key_bind_reaches_the_game_with_its_source_and_modifiers_and_runs_its_action_until_disposed()
    {
        using var players = new TwoPlayers();
        var a = players.A;
        var pressed = 0;
        // The arguments are modifiers, key, action and source. The game's BindKeydown call carries
        // key, modifiers and source at indexes 1 to 3.
        var bind = (IDisposable)a.Api("IInput").Call("RegisterKeyBind", a.Enum("Input.ModifierKeys", "Control"), a.Enum("Input.Key", "R"),
            (Action)(() => pressed++), a.Enum("Input.KeySource", "Polled"))!;
        Assert.Contains(a.Game.Received["OblivionInputHandler.BindKeydown"], args => $"{args[1]} {args[2]} {args[3]}" == "R Control Polled");

        a.Session.Run("key R Control");
        players.RunUntil(() => pressed == 1);
        // After Dispose the same key press is handled as 0 by the host, and the counter stays at
        // 1.
        bind.Dispose();
        a.Session.Run("key R Control");
        players.RunUntil(() => a.Log.Contains("[host] key R Control -> handled 0"));
        Assert.Equal(1, pressed);
    }

    [Fact]
    public void The_players_api_gives_the_local_player_its_main_character_and_the_players_of_the_area()
    {
        using var players = new TwoPlayers();
        players.JoinArea();
        var (a, api) = (players.A, players.A.Api("IPlayers"));
        // Waits for both players, since the area's player list fills in over frames.
        players.RunUntil(() => Sdk.Items(api.Get("AreaPlayers")!).Count == 2);

        var localId = a.Resolve(a.TypeOf("BraviLor.SDK.Client.Relay.State.ClientState")).Get("LocalPlayerId");
        Assert.NotNull(api.Get("LocalPlayer"));
        Assert.Equal(localId, Sdk.Of(api.Get("LocalMainCharacter")!).Get("PlayerId"));
        var entities = a.Resolve(a.TypeOf("BraviLor.SDK.Client.Entities.IEntities")).Target;
        // Called by its getter name, with the entities object as its only argument. It is expected
        // to yield both players.
        Assert.Equal(2, Sdk.Items(a.Static("OblivionMP.SDK.IEntitiesExtensions").Call("get_AllPlayers", entities)!).Count);
    }

    [Fact]
    public void A_marker_over_a_character_reaches_the_game_with_its_style_sanitized_and_is_changed_through_its_handle()
    {
        using var players = new TwoPlayers();
        players.JoinArea();
        var a = players.A;
        // Every style field is out of range on purpose, so the assertion below can show how each
        // one is sanitized.
        var style = a.Value("Values.MarkerStyle", ("FontSize", 0), ("Background", a.Color(2f, -1f, float.NaN, 0.5f)), ("MaxWidth", -5f),
            ("OffsetZ", -7f), ("Socket", " "), ("OutlineSize", -3), ("ShowWhenOccluded", true));

        var markers = a.Api("IMarkers");
        // The returned handle is passed to the later calls. The game numbers this first marker 1.
        var handle = markers.Call("CreateMarker", a.Api("IPlayers").Get("LocalMainCharacter"), "Hello", a.Color(1f, 0f, 0f, 1f), style);
        markers.Call("SetMarkerOpacity", handle, 0.5f);
        markers.Call("SetMarkerText", handle, "Bye", a.Color(0f, 1f, 0f, 1f));
        markers.Call("DestroyMarker", handle);
        // The game's second marker has an id of its own.
        markers.Call("SetMarkerOpacity", markers.Call("CreateMarker", a.Api("IPlayers").Get("LocalMainCharacter"), "Two", a.Color(1f, 1f, 1f, 1f)), 1f);

        // FontSize 0 becomes 26. Background 2, -1, NaN becomes 1, 0, 0 with alpha 0.5 kept.
        // MaxWidth -5 and OutlineSize -3 become 0, and OffsetZ -7 is kept.
        Assert.True(a.Called("MarkerControl.CreateMarker", "\"Hello\", 1, 0, 0, 1, &{ FontSize=26, BackgroundR=1, BackgroundG=0, BackgroundB=0, " +
            "BackgroundA=0.5, MaxWidth=0, OffsetZ=-7, OutlineSize=0, OutlineR=0, OutlineG=0, OutlineB=0, OutlineA=1, ShowWhenOccluded=1 }, 0x0"), a.Log);
        Assert.True(a.Called("MarkerControl.SetMarkerOpacity", "1, 0.5") && a.Called("MarkerControl.SetMarkerText", "1, \"Bye\", 0, 1, 0, 1"), a.Log);
        // Marker 1 is destroyed, and the second marker gets id 2.
        Assert.True(a.Called("MarkerControl.DestroyMarker", "1") && a.Called("MarkerControl.SetMarkerOpacity", "2, 1"), a.Log);
    }

    [Fact]
    public void The_level_a_players_game_gives_is_the_level_of_their_character_at_the_relay_and_in_the_other_game()
    {
        using var players = new TwoPlayers();
        players.JoinArea();
        var b = players.B;
        players.A.Session.Run("set LevelComponent.Level 12");

        // What B's game holds of A's character, read as a mod there reads a component of a player's character.
        var sync = new SdkValue(b.Static("OblivionMP.SDK.SDK").Get("Sync"), b.TypeOf("OblivionMP.SDK.Api.IOblivionSyncApi"));
        var level = b.TypeOf("BraviLor.Relay.Common.Oblivion.ECS.Components.LevelComponent");
        // For each of B's area players, calls the generic Get with LevelComponent through
        // MakeGenericMethod. It then formats the result until one player shows Level=12.
        players.RunUntil(() => Sdk.Items(sync.Get("AreaPlayers")!).Any(p => GameHost.Game.FormatFields(p.GetType().GetMethod("Get")!.MakeGenericMethod(level).Invoke(p, null)!) == "{ Level=12 }"));
        // The relay had the level the game started with (1), then 12.
        Assert.Equal(2, players.RelayLog.Split("LevelComponent of 5 set by player 1").Length - 1);
    }

    [Fact]
    public void The_ui_api_shows_messages_in_the_game()
    {
        using var players = new TwoPlayers();
        var a = players.A;
        var ui = a.Api("IUserInterface");
        ui.Call("ShowMessage", "Hi", a.Enum("MessagePosition", "Bottom"), 2f);
        ui.Call("ShowGameMessage", "one", "two", "");

        Assert.True(a.Called("HudControl.ShowMessage", "\"Hi\", Bottom, 2"), a.Log);
        // An empty third text still reaches the widget as "", and the widget is made visible.
        Assert.True(a.Called("GameMessageWidget.SetThirdText", "\"\"") && a.Called("GameMessageWidget.SetVisibility", "1"), a.Log);
    }

    [Fact]
    public void The_local_player_is_resurrected_and_opens_a_creator_menu_while_another_players_character_is_refused()
    {
        using var players = new TwoPlayers();
        players.JoinArea();
        var a = players.A;
        players.RunUntil(() => Sdk.Items(a.Api("IPlayers").Get("AreaPlayers")!).Count == 2);
        var own = a.Api("IPlayers").Get("LocalMainCharacter");
        // The other character is the area player that is not equal to the local main character.
        var other = Sdk.Items(a.Api("IPlayers").Get("AreaPlayers")!).Single(c => !c.Equals(own));

        a.Static(Extensions).Call("ResurrectLocalPlayer", own);
        a.Static(Extensions).Call("OpenClassMenu", own);
        // Called on the remote character, so it is refused with a log line, and no BirthSign call
        // reaches the game.
        a.Static(Extensions).Call("OpenBirthSignMenu", other);
        // 4096 is A's own player pawn, 0x1000.
        players.RunUntil(() => a.Log.Contains("[game] event CharacterRebirthEvent { Actor=4096 }"));
        Assert.True(a.Called("CharacterCreatorControl.Open", "ClassMenu"), a.Log);
        Assert.Contains("OpenBirthSignMenu is local-player only and was called on a remote character. Ignoring.", a.Log);
        Assert.DoesNotContain("BirthSign)", a.Log);
    }

    [Fact]
    public void The_obsolete_api_binds_keys_places_markers_spawns_items_and_writes_only_the_local_players_values_which_reach_the_other_game()
    {
        using var players = new TwoPlayers();
        players.JoinArea();
        var (a, b) = (players.A, players.B);
        a.Session.Run("set ParentCellComponent.Kind Exterior");
        // A's game has its own values of them, which what the API sets replaces in A's game too.
        a.Session.Run("set VitalsComponent.Hp 55");
        a.Session.Run("set LocalEquipmentComponent.CurrentPoison 0");
        var sdk = a.Static("OblivionMP.SDK.SDK");
        var sync = new SdkValue(sdk.Get("Sync"), a.TypeOf("OblivionMP.SDK.Api.IOblivionSyncApi"));
        players.RunUntil(() => Sdk.Items(sync.Get("AreaPlayers")!).Count == 2);
        var own = sync.Get("LocalPlayer")!;
        // Matched by PlayerId rather than by the object itself.
        var other = Sdk.Items(sync.Get("AreaPlayers")!).Single(p => !Equals(Sdk.Of(p).Get("PlayerId"), Sdk.Of(own).Get("PlayerId")));

        // Waits until B has A's Hp of 55, so the later Hp=50 is a change that B must receive.
        players.RunUntil(() => b.Log.Contains("VitalsComponent { Hp=55,"));
        Sdk.Of(own).Set("Hp", 50f);
        Sdk.Of(own).Set("Position", new System.Numerics.Vector3(7, 8, 9));
        Sdk.Of(own).Call("AddItemToInventory", Activator.CreateInstance(a.TypeOf("BraviLor.Relay.Common.Oblivion.FormId"), 0xC2u), 7);
        // A write to a character this player does not own is refused and logged.
        Sdk.Of(other).Set("Hp", 1f);
        new SdkValue(sdk.Get("Markers"), a.TypeOf("OblivionMP.SDK.Api.IMarkerApi")).Call("CreateMarker", own, "Old", a.Color(1f, 1f, 1f, 1f));
        new SdkValue(sdk.Get("Input"), a.TypeOf("OblivionMP.SDK.Api.IInputApi"))
            .Call("RegisterKeyBind", a.Enum("Input.Key", "F5"), (Action)(() => { }), a.Enum("Input.KeySource", "GameAndUi"));

        // Form, count 2, position, then two trailing -1 values.
        sync.Call("SpawnDroppedItem", Activator.CreateInstance(a.TypeOf("BraviLor.Relay.Common.Oblivion.FormId"), 0xC1u), 2,
            new System.Numerics.Vector3(4, 5, 6), -1f, -1f);

        string[] set = ["VitalsComponent { Hp=50,", "Position=<7, 8, 9>", "Count=7,", "StackCountComponent { Count=2 }"];
        players.RunUntil(() => set.All(b.Log.Contains) && a.Log.Contains("[game] VitalsSyncSystem.Callback: entity id: 5 VitalsComponent { Hp=50,"));
        // Runs 30 more frames, so that any later sync from A's game would have had time to replace
        // what the API set in B.
        var frames = 0;
        players.RunUntil(() => ++frames > 30);
        // What B's game shows last is still what the API set in A's.
        Assert.Contains("Hp=50,", b.Log.Split('\n').Last(l => l.Contains("VitalsComponent {")));
        Assert.Contains("Count=7,", b.Log.Split('\n').Last(l => l.Contains(" EquipmentComponent {")));
        Assert.Contains("Position=<7, 8, 9>", b.Log.Split('\n').Last(l => l.Contains("TransformComponent shown {")));
        // A's game took them from the API's values of its player, and keeps them.
        Assert.Contains("[game] TransformSyncSystem.Callback: entity id: 5 TransformComponent { Position=<7, 8, 9>", a.Log);
        Assert.Contains("[game] EquipmentSyncSystem.Callback: entity id: 5 EquipmentComponent { Items=[{ FormId=000000C2, Count=7,", a.Log);
        // The log line from the refused Hp write on the other player's character.
        Assert.Contains("Attempted to set Hp on a non-owned entity. This is not allowed.", a.Log);
        // The marker on the local character reaches the game with pawn 0x1000 as its first
        // argument.
        Assert.Contains("0x1000, \"Old\", 1, 1, 1, 1, &{ FontSize=26,", a.Log);
        // The obsolete RegisterKeyBind takes no modifiers, so the game receives None.
        Assert.Contains(a.Game.Received["OblivionInputHandler.BindKeydown"], args => $"{args[1]} {args[2]} {args[3]}" == "F5 None GameAndUi");
    }
}
