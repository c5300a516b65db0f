// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
namespace BraviLor.SDK.Client.Entities;

/// <summary>The SDK's view of the world's entities for mods; the host makes it before any mod code runs.</summary>
public interface IEntities
{
}

/// <summary>The view the framework registers for <see cref="IEntities"/>.</summary>
internal sealed class Entities : IEntities
{
}
