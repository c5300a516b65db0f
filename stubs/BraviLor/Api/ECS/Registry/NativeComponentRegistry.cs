// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
namespace BraviLor.Api.ECS.Registry;

/// <summary>
/// Runs every registration when it is created, in the order they were registered, so the indexes
/// the game sees are the same on every run with the same mods.
/// </summary>
public class NativeComponentRegistry : INativeComponentRegistry
{
    private readonly List<Type> _types = [];

    public NativeComponentRegistry(IEnumerable<INativeComponentRegistration> registrations)
    {
        foreach (var registration in registrations)
            registration.Register(this);
    }

    public void RegisterComponent<T>(T defaultValue) where T : unmanaged
    {
        if (!_types.Contains(typeof(T)))
            _types.Add(typeof(T));
    }

    public IReadOnlyList<Type> GetComponentTypes() => _types;
}
