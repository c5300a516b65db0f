// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
namespace BraviLor.Api.ECS.Registry;

/// <summary>
/// The types the game reads and writes in place (components and game events), each known to the
/// game by its index in <see cref="GetComponentTypes"/>.
/// </summary>
public interface INativeComponentRegistry
{
    /// <summary>Adds T once; registering it again keeps its first index. The value only lets callers infer T.</summary>
    void RegisterComponent<T>(T defaultValue) where T : unmanaged;

    IReadOnlyList<Type> GetComponentTypes();
}

/// <summary>Registers a set of types with the <see cref="INativeComponentRegistry"/> when it is created.</summary>
public interface INativeComponentRegistration
{
    void Register(INativeComponentRegistry registry);
}
