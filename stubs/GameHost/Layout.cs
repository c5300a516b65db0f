// Part of the stand-in for the game (stubs/GameHost): the game folder the mod is installed in.
using System.Text.Json.Nodes;

namespace GameHost;

internal static class Layout
{
    /// <summary>
    /// Copies the installed mod (built beside the host under game/) into the game folder, and
    /// points its Config.json at the options' port and client id. A settings file already in the
    /// folder (the mod's Config.json, the SDK's config.json) is the player's and kept as edited.
    /// </summary>
    public static string Prepare(Options options)
    {
        var dir = Path.GetFullPath(options.Dir ?? Path.Combine(Path.GetTempPath(), $"oblivionmp-game-{Environment.ProcessId}"));
        var source = Path.Combine(AppContext.BaseDirectory, "game");
        foreach (var file in Directory.EnumerateFiles(source, "*", SearchOption.AllDirectories))
        {
            var target = Path.Combine(dir, Path.GetRelativePath(source, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            if (!File.Exists(target) || !Path.GetFileName(target).Equals("config.json", StringComparison.OrdinalIgnoreCase))
                File.Copy(file, target, overwrite: true);
        }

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
