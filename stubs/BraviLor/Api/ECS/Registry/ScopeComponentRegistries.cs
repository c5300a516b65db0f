// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using Friflo.Engine.ECS;

namespace BraviLor.Api.ECS.Registry;

/// <summary>The components the game adds to the entity of one kind of scope (area, player, world, cell).</summary>
public interface IScopeComponentRegistry
{
    /// <summary>Adds T once. The value only lets callers infer T.</summary>
    void RegisterComponent<T>(T defaultValue = default) where T : struct, IComponent;

    /// <summary>Adds the registered components to the scope's archetype.</summary>
    void AddTo(ArchetypeBuilder archetype);
}

/// <summary>Runs the registrations of its scope when it is created.</summary>
public abstract class ScopeComponentRegistry : IScopeComponentRegistry
{
    private readonly Dictionary<Type, Action<ArchetypeBuilder>> _components = [];

    public void RegisterComponent<T>(T defaultValue = default) where T : struct, IComponent
        => _components.TryAdd(typeof(T), static archetype => archetype.Add<T>());

    public void AddTo(ArchetypeBuilder archetype)
    {
        foreach (var add in _components.Values)
            add(archetype);
    }
}

public interface IAreaComponentRegistry : IScopeComponentRegistry;

public interface IAreaComponentRegistration
{
    void Register(IAreaComponentRegistry registry);
}

public class AreaComponentRegistry : ScopeComponentRegistry, IAreaComponentRegistry
{
    public AreaComponentRegistry(IEnumerable<IAreaComponentRegistration> registrations)
    {
        foreach (var registration in registrations)
            registration.Register(this);
    }
}

public interface IPlayerComponentRegistry : IScopeComponentRegistry;

public interface IPlayerComponentRegistration
{
    void Register(IPlayerComponentRegistry registry);
}

public class PlayerComponentRegistry : ScopeComponentRegistry, IPlayerComponentRegistry
{
    public PlayerComponentRegistry(IEnumerable<IPlayerComponentRegistration> registrations)
    {
        foreach (var registration in registrations)
            registration.Register(this);
    }
}

public interface IWorldComponentRegistry : IScopeComponentRegistry;

public interface IWorldComponentRegistration
{
    void Register(IWorldComponentRegistry registry);
}

public class WorldComponentRegistry : ScopeComponentRegistry, IWorldComponentRegistry
{
    public WorldComponentRegistry(IEnumerable<IWorldComponentRegistration> registrations)
    {
        foreach (var registration in registrations)
            registration.Register(this);
    }
}

public interface ICellComponentRegistry : IScopeComponentRegistry;

public interface ICellComponentRegistration
{
    void Register(ICellComponentRegistry registry);
}

public class CellComponentRegistry : ScopeComponentRegistry, ICellComponentRegistry
{
    public CellComponentRegistry(IEnumerable<ICellComponentRegistration> registrations)
    {
        foreach (var registration in registrations)
            registration.Register(this);
    }
}
