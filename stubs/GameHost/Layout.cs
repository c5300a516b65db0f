// Part of the stand-in for the game (stubs/GameHost): the game folder the mod is installed in.
using System.Text.Json.Nodes;

namespace GameHost;

internal static class Layout
{
    /// <summary>The installed mod, built beside the host; none beside the copy that runs as a game folder's executable.</summary>
    public static string Installed => Path.Combine(AppContext.BaseDirectory, "game");

    /// <summary>
    /// The game's executable, two folders below the game folder as in the game, where the mod takes the
    /// game's root from the running executable to read its plugin list (Content/Dev/ObvData/Data/Plugins.txt).
    /// </summary>
    public static string Executable(string dir) => Path.Combine(dir, "Binaries", "Win64", OperatingSystem.IsWindows() ? "GameHost.exe" : "GameHost");

    /// <summary>
    /// Copies the installed mod (built beside the host under game/) into the game folder, and
    /// points its Config.json at the options' port and client id. A settings file already in the
    /// folder (the mod's Config.json, the SDK's config.json) is the player's and kept as edited.
    /// </summary>
    public static string Prepare(Options options)
    {
        var dir = Path.GetFullPath(options.Dir ?? Path.Combine(Path.GetTempPath(), $"oblivionmp-game-{Environment.ProcessId}"));
        var source = Installed;
        foreach (var file in Directory.EnumerateFiles(source, "*", SearchOption.AllDirectories))
        {
            var target = Path.Combine(dir, Path.GetRelativePath(source, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            if (!File.Exists(target) || !Path.GetFileName(target).Equals("config.json", StringComparison.OrdinalIgnoreCase))
                File.Copy(file, target, overwrite: true);
        }

        // The host itself, as the game's executable.
        var binaries = Directory.CreateDirectory(Path.GetDirectoryName(Executable(dir))!).FullName;
        foreach (var file in Directory.EnumerateFiles(AppContext.BaseDirectory, "GameHost*"))
            File.Copy(file, Path.Combine(binaries, Path.GetFileName(file)), overwrite: true);

        var configPath = Path.Combine(dir, "Config.json");
        var config = JsonNode.Parse(File.ReadAllText(configPath))!.AsObject();
        if (options.Port is { } port)
        {
            config["Port"] = port;
        }

        if (options.ClientId is { } clientId)
        {
            config["ClientId"] = clientId;
        }

        File.WriteAllText(configPath, config.ToJsonString());
        if (options.LauncherPlayerId is not null || options.LauncherTicket is not null)
        {
            // What the launcher leaves for the game to read once at start.
            File.WriteAllLines(Path.Combine(dir, "oblivion_handshake.env"),
                [$"PLAYER_ID={options.LauncherPlayerId}", $"TICKET={options.LauncherTicket}"]);
        }

        return dir;
    }
}
