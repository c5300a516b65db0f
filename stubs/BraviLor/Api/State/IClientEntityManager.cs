// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
namespace BraviLor.Api.State;

/// <summary>Makes the networked entities this client creates itself.</summary>
public interface IClientEntityManager
{
}
