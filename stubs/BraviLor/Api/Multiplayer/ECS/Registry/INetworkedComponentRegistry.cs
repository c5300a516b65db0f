// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using BraviLor.Api.Multiplayer.ECS.Components;

namespace BraviLor.Api.Multiplayer.ECS.Registry;

/// <summary>The networked component types, each with the id it is known by on the network.</summary>
public interface INetworkedComponentRegistry
{
    /// <summary>Calls back once per networked component: typed for those with a type here, untyped for mod ones.</summary>
    void Accept(INetworkedComponentRegistryCallback callback);

    NetworkedComponentId GetNetworkedComponentId<T>() where T : struct, INetworkedComponent;

    /// <summary>Adds T once; registering it again keeps its first id. The value only lets callers infer T.</summary>
    void RegisterComponent<T>(T defaultValue = default) where T : struct, INetworkedComponent;
}

/// <summary>Registers a set of networked components with the <see cref="INetworkedComponentRegistry"/> when it is created.</summary>
public interface INetworkedComponentRegistration
{
    void Register(INetworkedComponentRegistry registry);
}

/// <summary>Visits the components of an <see cref="INetworkedComponentRegistry"/>.</summary>
public interface INetworkedComponentRegistryCallback
{
    void AcceptComponent<T>(INetworkedComponentRegistry registry, T defaultValue = default) where T : struct, INetworkedComponent;

    void AcceptModComponent(INetworkedComponentRegistry registry, ModComponentInfo info, string typeFullName);
}
