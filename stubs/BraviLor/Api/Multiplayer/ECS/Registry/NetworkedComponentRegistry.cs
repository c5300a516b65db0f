// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using BraviLor.Api.Multiplayer.ECS.Components;

namespace BraviLor.Api.Multiplayer.ECS.Registry;

/// <summary>
/// Numbers the networked components in registration order, running every registration when it is
/// created, so every client with the same mods knows a component by the same id.
/// </summary>
public class NetworkedComponentRegistry : INetworkedComponentRegistry
{
    private readonly Dictionary<Type, NetworkedComponentId> _ids = [];
    private readonly List<Action<INetworkedComponentRegistryCallback>> _visits = [];

    public NetworkedComponentRegistry(IEnumerable<INetworkedComponentRegistration> registrations)
    {
        foreach (var registration in registrations)
            registration.Register(this);
    }

    public void RegisterComponent<T>(T defaultValue = default) where T : struct, INetworkedComponent
    {
        if (_ids.TryAdd(typeof(T), new NetworkedComponentId((ushort)_ids.Count)))
            _visits.Add(callback => callback.AcceptComponent(this, defaultValue));
    }

    public void Accept(INetworkedComponentRegistryCallback callback)
    {
        foreach (var visit in _visits)
            visit(callback);
    }

    /// <summary>Throws for a type that was never registered.</summary>
    public NetworkedComponentId GetNetworkedComponentId<T>() where T : struct, INetworkedComponent
        => _ids.TryGetValue(typeof(T), out var id) ? id : throw new KeyNotFoundException($"{typeof(T).Name} is not a registered networked component.");
}

/// <summary>
/// The framework's own networked components: the entity state it owns (metadata, scopes) travels
/// with the entity messages, so it registers none.
/// </summary>
public class DefaultNetworkedComponentRegistration : INetworkedComponentRegistration
{
    public void Register(INetworkedComponentRegistry registry)
    {
    }
}
