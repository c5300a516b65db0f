// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
namespace BraviLor.Api.Multiplayer.ECS.Managers;

/// <summary>Keeps track of who owns each networked entity; the host registers it for the handlers that ask.</summary>
public class NetworkedOwnershipManager
{
}
