// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
namespace BraviLor.Api.DI;

/// <summary>
/// A service the container starts once everything is registered; it subscribes to what it needs in
/// <see cref="OnScopeStart"/> and lets go of it when the container disposes it.
/// </summary>
public interface IHostedService
{
    void OnScopeStart();
}
