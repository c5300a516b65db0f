// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
namespace BraviLor.Api.Multiplayer.ECS.Registry;

/// <summary>
/// What the registry knows of a networked component that a server mod defines and the client has
/// no type for. The client loads no server mods, so nothing here reads it.
/// </summary>
public readonly struct ModComponentInfo;
