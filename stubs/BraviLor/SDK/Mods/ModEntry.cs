// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
namespace BraviLor.SDK.Mods;

/// <summary>The class the mod loader makes for a mod, tells its folder and inits.</summary>
public interface IModEntry
{
    void SetModDirectory(string directory);

    void Init();
}

/// <summary>The [ModEntry] classes, declared from the mods' module initializers when they load.</summary>
public static class ModEntryRegistry
{
    private static readonly Lock _lock = new();
    private static readonly List<Type> _declared = [];

    /// <summary>Declaring a class again keeps it once.</summary>
    public static void Declare<T>() where T : class, IModEntry
    {
        lock (_lock)
        {
            if (!_declared.Contains(typeof(T)))
                _declared.Add(typeof(T));
        }
    }

    internal static IReadOnlyList<Type> Declared
    {
        get
        {
            lock (_lock)
            {
                return [.. _declared];
            }
        }
    }
}
