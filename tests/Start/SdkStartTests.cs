/*
 * Lays out a test game folder, starts the mod host in it and reads everything from the captured
 * output. It checks that the SDK entry starts, reads its config from the mods folder and binds
 * Ctrl+Shift+F5 once. It then presses that key and runs one frame.
 */
using GameHost;

namespace OblivionMpCSharpMod.Tests.Start;

/// <summary>The SDK as the mod loader loads it from the game folder's mods folder.</summary>
[Collection("Game host")]
public class SdkStartTests
{
    [Fact]
    public void The_sdk_mod_starts_reads_its_config_and_binds_ctrl_shift_f5_once()
    {
        var dir = Layout.Prepare(new Options(Path.Combine(Path.GetTempPath(), "oblivionmp-test-" + Guid.NewGuid()), null, null, null, null, 30));
        var output = new StringWriter();
        var game = new Game(output);
        var session = new Session(new ModHost(Path.Combine(dir, "OblivionMpCSharpMod.dll")), game, output);
        session.Start();

        var log = output.ToString();
        Assert.Contains("Initialised mod entry OblivionMP.SDK.Mod", log);
        Assert.Contains($"Read mod config OblivionMP.SDK.ClientConfig from {Path.Combine(dir, "mods", "OblivionMP.SDK", "config.json")}", log);
        // Exactly one BindKeydown call is allowed for F5 with Control, Shift; a second binding
        // would fail Assert.Single.
        Assert.Single(game.Received["OblivionInputHandler.BindKeydown"], args => args[1]!.ToString() == "F5" && args[2]!.ToString() == "Control, Shift");

        session.Run("key F5 Control,Shift");
        // One frame of 1/30 s runs before the output is read for the handled key and the reload.
        session.Frame(1f / 30);
        Assert.Contains("[host] key F5 Control,Shift -> handled 1", output.ToString());
        Assert.Contains("Reloaded 0 web page(s) from disk.", output.ToString());
        session.Stop();
    }
}
