// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
namespace BraviLor.SDK.Client.Relay.Host;

/// <summary>Hosts the relay connection for the container's lifetime; the host registers it beside the relay client.</summary>
public class RelayClientService
{
}
