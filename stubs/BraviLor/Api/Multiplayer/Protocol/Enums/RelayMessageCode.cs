// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
namespace BraviLor.Api.Multiplayer.Protocol.Enums;

/// <summary>What a relay message is; the codes of the mods' RPC verbs start at their manifests' offsets.</summary>
public enum RelayMessageCode : ushort
{
}
