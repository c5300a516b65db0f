// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using Friflo.Engine.ECS;

namespace BraviLor.Api.ECS.Registry;

/// <summary>
/// Collects the component types of an archetype before it is registered with the world. Adding a
/// type twice keeps it once, since an archetype is a set of types.
/// </summary>
public sealed class ArchetypeBuilder
{
    private readonly List<Type> _componentTypes = [];

    public IReadOnlyList<Type> ComponentTypes => _componentTypes;

    public ArchetypeBuilder Add<T>() where T : struct, IComponent
    {
        if (!_componentTypes.Contains(typeof(T)))
            _componentTypes.Add(typeof(T));
        return this;
    }
}
