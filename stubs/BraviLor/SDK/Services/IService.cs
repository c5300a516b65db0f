// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
namespace BraviLor.SDK.Services;

/// <summary>
/// A long-lived service of a mod, held by <see cref="ServiceRegistry"/>. Its <see cref="Switch"/>
/// says whether it is enabled; <see cref="Switched"/> is told each time that changes.
/// </summary>
public interface IService
{
    ServiceSwitch Switch { get; }

    void Switched(bool enabled);
}

/// <summary>A service with work to do once it is enabled, such as subscribing to events.</summary>
public interface IStartedService : IService
{
    void Start();
}

/// <summary>A service that is updated each frame while it is enabled.</summary>
public interface IUpdatingService : IService
{
    void Update(in UpdateTime time);
}
