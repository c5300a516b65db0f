// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
namespace BraviLor.SDK;

/// <summary>Tells shared framework code which side of the relay it runs on.</summary>
public sealed class ServerSideSettings
{
    private ServerSideSettings(bool isServer) => IsServer = isServer;

    public bool IsServer { get; }

    public static ServerSideSettings Client() => new(false);
}
