// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using System.Diagnostics.CodeAnalysis;
using BraviLor.Api.ECS.Registry;
using BraviLor.Api.Idents;
using Friflo.Engine.ECS;
using Friflo.Engine.ECS.Systems;

namespace BraviLor.Api.ECS.Worlds;

/// <summary>
/// The world: the entity store, the systems that run over it and the archetypes registered with it.
/// Every archetype registration the container knows runs when the world is created, so archetype
/// ids are set before anything that needs the world can use them.
/// </summary>
public class Store : EntityStore, IArchetypeRegistry
{
    /// <summary>Component types by archetype id; id N is at index N - 1, so the default id names none.</summary>
    private readonly List<Type[]> _archetypes = [];

    private Thread? _thread;

    public Store(IEnumerable<IArchetypeRegistration> registrations)
    {
        SystemRoot = new SystemRoot(this);
        foreach (var registration in registrations)
            registration.Register(this);
    }

    public SystemRoot SystemRoot { get; }

    public ArchetypeId RegisterArchetype(ArchetypeBuilder builder)
    {
        _archetypes.Add([.. builder.ComponentTypes]);
        return new ArchetypeId(_archetypes.Count);
    }

    /// <summary>The component types an entity of the archetype is created with.</summary>
    internal bool TryGetArchetype(ArchetypeId archetype, [NotNullWhen(true)] out IReadOnlyList<Type>? componentTypes)
    {
        var index = archetype.RawValue - 1;
        componentTypes = index >= 0 && index < _archetypes.Count ? _archetypes[index] : null;
        return componentTypes != null;
    }

    /// <summary>Every archetype registered so far.</summary>
    internal IEnumerable<ArchetypeId> Archetypes => Enumerable.Range(1, _archetypes.Count).Select(id => new ArchetypeId(id));

    /// <summary>Entities created from the archetype afterwards also carry <paramref name="componentTypes"/>.</summary>
    internal void ExtendArchetype(ArchetypeId archetype, IEnumerable<Type> componentTypes)
        => _archetypes[archetype.RawValue - 1] = [.. _archetypes[archetype.RawValue - 1].Union(componentTypes)];

    /// <summary>Records the thread the world is updated on (the game's thread that drives the mod).</summary>
    public void SetThread(Thread thread) => _thread = thread;

    /// <summary>The first system of type T under <see cref="SystemRoot"/>, searched depth first.</summary>
    public bool TryGetSystem<T>([NotNullWhen(true)] out T? system) where T : BaseSystem
    {
        system = Find<T>(SystemRoot);
        return system != null;
    }

    /// <summary>Throws when no system of type T is under <see cref="SystemRoot"/>.</summary>
    public T GetSystem<T>() where T : BaseSystem
        => Find<T>(SystemRoot) ?? throw new InvalidOperationException($"No {typeof(T).Name} in the world's systems.");

    private static T? Find<T>(SystemGroup group) where T : BaseSystem
    {
        foreach (var child in group)
        {
            if (child is T found)
                return found;
            if (child is SystemGroup inner && Find<T>(inner) is { } deeper)
                return deeper;
        }
        return null;
    }
}
