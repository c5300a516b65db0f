// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
namespace BraviLor.Api.Multiplayer.Client;

/// <summary>The client's connection to the relay server.</summary>
public interface IRelayClient
{
    /// <summary>The round trip to the relay, in milliseconds, each time it is measured anew.</summary>
    event Action<int>? OnPingUpdated;
}
