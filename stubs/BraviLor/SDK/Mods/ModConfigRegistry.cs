// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
namespace BraviLor.SDK.Mods;

/// <summary>The [ModConfig] classes, declared from the mods' module initializers with the file each is read from.</summary>
public static class ModConfigRegistry
{
    private static readonly Lock _lock = new();
    private static readonly List<(Type Type, string FileName)> _declared = [];

    /// <summary>Declaring a class again keeps it once.</summary>
    public static void Declare<T>(string fileName) where T : class, new()
    {
        lock (_lock)
        {
            if (!_declared.Exists(declared => declared.Type == typeof(T)))
                _declared.Add((typeof(T), fileName));
        }
    }

    internal static IReadOnlyList<(Type Type, string FileName)> Declared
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
