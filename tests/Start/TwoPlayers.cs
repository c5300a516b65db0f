extern alias relayserver;
using GameHost;
using relayserver::RelayServer;

namespace OblivionMpCSharpMod.Tests.Start;

/// <summary>One game host as a player runs it: its mod, game, session and everything it printed.</summary>
internal sealed record Player(ModHost Mod, Game Game, Session Session, StringWriter Output)
{
    public string Log => Output.ToString();

    /// <param name="dir">The game folder, as <c>--dir</c> gives it: one laid out before, to start again; by default a new one.</param>
    public static Player Join(int port, string clientId, string? launcherPlayerId = null, string? launcherTicket = null,
        string? dir = null)
    {
        dir = Layout.Prepare(new Options(dir ?? Path.Combine(Path.GetTempPath(), "oblivionmp-test-" + Guid.NewGuid()), port, clientId,
            launcherPlayerId, launcherTicket, 30));
        var mod = new ModHost(Path.Combine(dir, "OblivionMpCSharpMod.dll"));
        var output = new StringWriter();
        var game = new Game(output);
        var session = new Session(mod, game, output);
        // The game runs in its folder, where the launcher leaves its hand-off file; the mod reads it at start.
        var current = Environment.CurrentDirectory;
        Environment.CurrentDirectory = dir;
        try
        {
            session.Start();
        }
        finally
        {
            Environment.CurrentDirectory = current;
        }

        return new Player(mod, game, session, output);
    }

    /// <summary>A built-in text of the mod, as the player's culture gives it.</summary>
    public string Text(string name) =>
        (string)Mod.Type("OblivionMpCSharpMod.Resources.BuiltinTexts").GetProperty(name, System.Reflection.BindingFlags.Static |
            System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)!.GetValue(null)!;

    /// <summary>A service of the mod's container, by its property on the mod's <c>DI</c>, e.g. "OblivionClientState".</summary>
    public object Service(string property)
    {
        var di = Mod.Type("OblivionMpCSharpMod.DI");
        var instance = di.GetProperty("Instance", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)!.GetValue(null)!;
        return di.GetProperty(property)!.GetValue(instance)!;
    }

    /// <summary>Whether the game reads the player as connected from the state the mod writes for it.</summary>
    public bool GameSeesConnected => (bool)Service("OblivionClientState").GetType().GetProperty("IsConnected")!.GetValue(Service("OblivionClientState"))!;

    /// <summary>The game was called at <paramref name="path"/> (on its target) with <paramref name="value"/> last.</summary>
    public bool Called(string path, string value) =>
        Log.Split('\n').Any(l => l.StartsWith($"[game] {path}(0x") && l.TrimEnd().EndsWith($", {value})"));

    /// <summary>Asks the mod's area state what the game asks it: "GetIsInRoom" or "GetIsMasterClient".</summary>
    public unsafe bool AreaFlag(string function)
    {
        var block = Session.Managed!.GetType().GetField("OblivionMpAreaState")!.GetValue(Session.Managed)!;
        var target = (nint)block.GetType().GetField("ManagedTarget")!.GetValue(block)!;
        var call = (nint)block.GetType().GetField(function)!.GetValue(block)!;
        return ((delegate* unmanaged<nint, int>)call)(target) != 0;
    }
}

/// <summary>The relay stand-in on loopback and two players connected to it, stopped together.</summary>
internal sealed class TwoPlayers : IDisposable
{
    private readonly StringWriter _relayLog = new();
    private bool _relayStopped;

    /// <param name="launcherA">The player id and ticket the launcher hands A, if any.</param>
    public TwoPlayers(string clientA = "11111111-aaaa-1111-1111-111111111111", string clientB = "22222222-bbbb-2222-2222-222222222222",
        (string PlayerId, string Ticket)? launcherA = null)
    {
        Relay = new Relay(line => { lock (_relayLog) _relayLog.WriteLine(line); }, 1024);
        Relay.Start(0);
        A = Player.Join(Relay.Port, clientA, launcherA?.PlayerId, launcherA?.Ticket);
        B = Player.Join(Relay.Port, clientB);
    }

    public Relay Relay { get; }
    public Player A { get; }
    public Player B { get; }

    public string RelayLog
    {
        get { lock (_relayLog) return _relayLog.ToString(); }
    }

    /// <summary>A, then B, in <paramref name="area"/>, each with its main character bound; A is first in, so the master.</summary>
    public void JoinArea(string area = "Tamriel")
    {
        A.Session.Run($"level {area}");
        RunUntil(() => A.Log.Contains("Bound the local main character"));
        B.Session.Run($"level {area}");
        RunUntil(() => B.Log.Contains("Bound the local main character"));
    }

    /// <summary>
    /// Both players in exterior cell 3,4, so each game spawns the other's character; waits until each
    /// game has its actor of it and that actor's ref id: the first a game spawns, pawn 0x2010 (8208)
    /// and ref FF000800.
    /// </summary>
    public void MeetInCell()
    {
        foreach (var player in new[] { A, B })
        {
            player.Session.Run("set ParentCellComponent.Kind Exterior");
            player.Session.Run("set ParentCellComponent.X 3");
            player.Session.Run("set ParentCellComponent.Y 4");
        }

        RunUntil(() => A.Log.Contains("EntityActorState.GetEntityRefId") && B.Log.Contains("EntityActorState.GetEntityRefId"));
    }

    /// <summary>Runs frames of the relay and both games until <paramref name="done"/> holds, at most about 10 s.</summary>
    /// <param name="answered">The relay's answers reach the games before their next frame, as from a relay running on its own.</param>
    public void RunUntil(Func<bool> done, bool answered = false)
    {
        for (var frame = 0; frame < 500 && !done(); frame++)
        {
            if (!_relayStopped)
                Relay.Poll();
            if (answered)
                Thread.Sleep(50);
            A.Session.Frame(1f / 30);
            B.Session.Frame(1f / 30);
            Thread.Sleep(20);
        }

        Assert.True(done(), $"A:\n{A.Log}\nB:\n{B.Log}\nRelay:\n{RelayLog}");
    }

    public void StopRelay()
    {
        _relayStopped = true;
        Relay.Stop();
    }

    public void Dispose()
    {
        // The relay answers each game's leave while it cleans up before the unload.
        A.Session.Stop(_relayStopped ? null : Relay.Poll);
        B.Session.Stop(_relayStopped ? null : Relay.Poll);
        if (!_relayStopped)
            StopRelay();
    }
}
