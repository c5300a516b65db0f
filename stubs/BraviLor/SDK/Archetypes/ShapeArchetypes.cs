// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using BraviLor.Api.Idents;

namespace BraviLor.SDK.Archetypes;

/// <summary>
/// The archetype each typed shape is bound to, by the shape's full name, so a shape in a mod's
/// assembly and one in another load context name the same archetype. Scopes bind theirs by the
/// scope's name. The relay names archetypes by these names.
/// </summary>
public static class ShapeArchetypes
{
    private static readonly Lock _lock = new();
    private static readonly Dictionary<string, ArchetypeId> _byName = [];

    public static void Bind(string shapeFullName, ArchetypeId archetype)
    {
        lock (_lock)
        {
            _byName[shapeFullName] = archetype;
        }
    }

    public static bool TryGet(Type shape, out ArchetypeId archetype)
    {
        lock (_lock)
        {
            return _byName.TryGetValue(shape.FullName ?? shape.Name, out archetype);
        }
    }

    internal static bool TryGet(string name, out ArchetypeId archetype)
    {
        lock (_lock)
        {
            return _byName.TryGetValue(name, out archetype);
        }
    }

    /// <summary>A name bound to the archetype; null when none is.</summary>
    internal static string? NameOf(ArchetypeId archetype)
    {
        lock (_lock)
        {
            return _byName.FirstOrDefault(pair => pair.Value == archetype).Key;
        }
    }
}
