// Stand-in for the game and its native side (stubs/GameHost): lays out a game folder, loads the
// mod, calls its entry points in the game's order, runs frames and takes typed commands.
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Runtime.InteropServices;
using GameHost;

var options = Options.Parse(args);
var output = Console.Out;
if (Directory.Exists(Layout.Installed))
{
    // Started from its build, the host lays out the game folder and runs as the game's executable there,
    // so the mod finds that folder as the game's root above the running executable, as in the game.
    var laidOut = Layout.Prepare(options);
    output.WriteLine($"[host] game folder {laidOut}");
    using var copy = Process.Start(Layout.Executable(laidOut), args)!;
    copy.WaitForExit();
    return copy.ExitCode;
}

var gameDir = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", ".."));
// The game runs in its folder, where the launcher leaves its hand-off file.
Directory.SetCurrentDirectory(gameDir);

var mod = new ModHost(Path.Combine(gameDir, "OblivionMpCSharpMod.dll"));
var game = new Game(output);
var session = new Session(mod, game, output);
session.Start();

var commands = new BlockingCollection<string>();
var reader = new Thread(() =>
{
    while (Console.ReadLine() is { } line)
    {
        commands.Add(line);
    }

    commands.Add("quit");
}) { IsBackground = true };
reader.Start();

var frame = TimeSpan.FromSeconds(1.0 / options.FramesPerSecond);
var running = true;
while (running)
{
    var started = DateTime.UtcNow;
    while (running && commands.TryTake(out var command))
    {
        running = session.Run(command);
    }

    if (running)
    {
        session.Frame((float)frame.TotalSeconds);
        var rest = frame - (DateTime.UtcNow - started);
        if (rest > TimeSpan.Zero)
        {
            Thread.Sleep(rest);
        }
    }
}

session.Stop();
output.WriteLine("[host] stopped");
return 0;

namespace GameHost
{
    internal sealed record Options(string? Dir, int? Port, string? ClientId, string? LauncherPlayerId, string? LauncherTicket,
        int FramesPerSecond)
    {
        public static Options Parse(string[] args)
        {
            string? Value(string name) =>
                args.SkipWhile(a => a != name).Skip(1).FirstOrDefault();

            return new Options(Value("--dir"), Value("--port") is { } port ? int.Parse(port) : null, Value("--client-id"),
                Value("--player-id"), Value("--ticket"), Value("--fps") is { } fps ? int.Parse(fps) : 30);
        }
    }
}
