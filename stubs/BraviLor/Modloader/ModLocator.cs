// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using Microsoft.Extensions.Logging;

namespace BraviLor.Modloader;

/// <summary>Where the mod keeps its files: the mods sit in <see cref="ModsDirectory"/>, one folder each.</summary>
public class PathSettings(string modDirectory)
{
    public string ModsDirectory { get; } = Path.Combine(modDirectory, "mods");
}

/// <summary>A mod found in the mods folder: its folder and the assembly named after it.</summary>
public sealed record LocatedMod(string Name, string Directory)
{
    public string AssemblyPath => Path.Combine(Directory, Name + ".dll");
}

/// <summary>
/// Finds the mods: each folder <c>mods/&lt;Name&gt;/</c> holding <c>&lt;Name&gt;.dll</c> is one
/// mod, the other assemblies in it are its dependencies. Folders are taken in name order, so every
/// run loads the mods in the same order.
/// </summary>
public class ModLocator(PathSettings settings, ILogger logger)
{
    public IReadOnlyList<LocatedMod> LocateMods()
    {
        if (!Directory.Exists(settings.ModsDirectory))
        {
            logger.LogInformation("No mods folder at {Path}", settings.ModsDirectory);
            return [];
        }

        var mods = Directory.GetDirectories(settings.ModsDirectory)
            .Order(StringComparer.Ordinal)
            .Select(directory => new LocatedMod(Path.GetFileName(directory), directory))
            .Where(mod => File.Exists(mod.AssemblyPath))
            .ToArray();
        foreach (var mod in mods)
            logger.LogInformation("Found mod {Name} at {Path}", mod.Name, mod.AssemblyPath);
        return mods;
    }
}
