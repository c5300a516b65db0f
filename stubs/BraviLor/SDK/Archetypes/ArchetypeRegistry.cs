// Part of a stand-in for the BraviLor multiplayer framework, written from the project's callers.
namespace BraviLor.SDK.Archetypes;

/// <summary>
/// Which mixins extend which archetype shapes. Mixins register at module load, so the table is
/// complete before any query runs.
/// </summary>
public static class ArchetypeRegistry
{
    private static readonly Lock _lock = new();
    private static readonly Dictionary<Type, Dictionary<Type, ComponentSet>> _extensions = [];

    /// <summary>
    /// Records that entities of the archetype shape also carry the mixin's components. Registering
    /// the same pair again keeps the first set.
    /// </summary>
    public static void Extend(Type archetype, Type mixin, ComponentSet components)
    {
        lock (_lock)
        {
            if (!_extensions.TryGetValue(archetype, out var mixins))
                _extensions[archetype] = mixins = [];
            mixins.TryAdd(mixin, components);
        }
    }

    /// <summary>Every extension recorded so far: the archetype shape and the components a mixin adds to it.</summary>
    internal static IReadOnlyList<(Type Archetype, ComponentSet Components)> Extensions
    {
        get
        {
            lock (_lock)
            {
                return [.. _extensions.SelectMany(e => e.Value.Values.Select(components => (e.Key, components)))];
            }
        }
    }

    /// <summary>The components the mixin adds to the archetype, when it extends it.</summary>
    public static bool TryGetExtension(Type archetype, Type mixin, out ComponentSet components)
    {
        lock (_lock)
        {
            if (_extensions.TryGetValue(archetype, out var mixins) && mixins.TryGetValue(mixin, out var found))
            {
                components = found;
                return true;
            }
        }
        components = null!;
        return false;
    }
}
