// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
namespace BraviLor.Api.Multiplayer.ECS.Jobs;

/// <summary>Adds jobs that run on networked components as their values arrive.</summary>
public interface INetworkedComponentJobRegistration
{
}

/// <summary>The framework's own jobs: its entity state arrives with the entity messages, so it has none.</summary>
public class DefaultNetworkedComponentJobRegistration : INetworkedComponentJobRegistration
{
}

/// <summary>The jobs run on networked components.</summary>
public class NetworkedComponentJobRegistry
{
}
