using BraviLor.SDK.Client.Relay.State;
using Friflo.Engine.ECS;
using Friflo.Engine.ECS.Systems;
using OblivionMpCSharpMod.ECS.Systems;
using OblivionMpCSharpMod.Interpolation;

namespace OblivionMpCSharpMod.ECS.Managers;

/// <summary>
/// Says which component types are smoothed, and how; <see cref="InterpolationSystemRegistry"/>
/// runs every registration when it is made.
/// </summary>
internal interface IInterpolationRegistration
{
    void Register(InterpolationSystemRegistry interpSystemRegistry);
}

/// <summary>
/// Builds one <see cref="InterpolationSystem{T}"/> per smoothed component type, all sharing the
/// settings and the ownership that tells local entities (never smoothed) from remote ones.
/// </summary>
internal class InterpolationSystemRegistry
{
    private readonly InterpolationSettings _settings;
    private readonly ClientOwnershipManager _ownership;
    private readonly List<BaseSystem> _systems = [];

    public InterpolationSystemRegistry(
        IEnumerable<IInterpolationRegistration> registrations,
        InterpolationSettings settings,
        ClientOwnershipManager ownership)
    {
        _settings = settings;
        _ownership = ownership;
        foreach (var registration in registrations)
        {
            registration.Register(this);
        }
    }

    public void AddInterpolation<T>(IValueInterpolation<T> valueInterpolation) where T : unmanaged, IComponent =>
        _systems.Add(new InterpolationSystem<T>(_settings, _ownership, valueInterpolation));

    /// <summary>The interpolation systems in registration order, as one group.</summary>
    public SystemGroup CreateSystemGroup()
    {
        var group = new SystemGroup();
        foreach (var system in _systems)
        {
            group.Add(system);
        }

        return group;
    }
}
