// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
namespace BraviLor.SDK.Client.Relay.ConflictResolution;

/// <summary>The client's reading of the relay's clock, by which the order of competing changes is decided.</summary>
public interface IClientNetworkTime
{
}

public class ClientNetworkTime : IClientNetworkTime
{
}
