// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Loader;
using System.Text.Json;
using BraviLor.Api.DI;
using BraviLor.SDK.Mods;
using DryIoc;
using Microsoft.Extensions.Logging;

namespace BraviLor.Modloader;

/// <summary>
/// Loads the located mods into the load context the host mod runs in, so a mod binds to the same
/// host and framework assemblies, and starts their entries through the container.
/// </summary>
public class ModLoader(IReadOnlyList<LocatedMod> mods, ILogger logger)
{
    private readonly List<(LocatedMod Mod, Assembly Assembly)> _loaded = [];

    private static AssemblyLoadContext Context
        => AssemblyLoadContext.GetLoadContext(typeof(ModLoader).Assembly) ?? AssemblyLoadContext.Default;

    /// <summary>The mods' own assemblies, in load order.</summary>
    public IEnumerable<Assembly> Assemblies => _loaded.Select(loaded => loaded.Assembly);

    /// <summary>
    /// Loads each mod's assembly and runs its module initializers at once, so what it declares at
    /// module load (entries, services, RPC handlers, archetype extensions) is known before the start goes on.
    /// A mod's generated ShapeRegistrations.RegisterAll is called as well, for registrations that are
    /// not module initializers of their own.
    /// </summary>
    public void LoadMods()
    {
        foreach (var mod in mods)
        {
            var assembly = Load(mod.AssemblyPath);
            RuntimeHelpers.RunModuleConstructor(assembly.ManifestModule.ModuleHandle);
            assembly.GetType("BraviLor.SDK.Generated.ShapeRegistrations")?.GetMethod("RegisterAll")?.Invoke(null, null);
            _loaded.Add((mod, assembly));
            logger.LogInformation("Loaded mod {Name} ({Assembly})", mod.Name, assembly.GetName().Name);
        }
    }

    /// <summary>
    /// Registers each declared [ModEntry] class, makes it through the container, tells it its folder
    /// and inits it, in declaration order.
    /// </summary>
    public void InitMods(DependencyContainerBase container)
    {
        ReadConfigs(container);
        foreach (var type in ModEntryRegistry.Declared)
        {
            container.Container.Register(type, type);
            var entry = (IModEntry)container.Container.Resolve(type)!;
            entry.SetModDirectory(_loaded.FirstOrDefault(loaded => loaded.Assembly == type.Assembly).Mod?.Directory ?? "");
            entry.Init();
            logger.LogInformation("Initialised mod entry {Entry}", type.FullName);
        }
    }

    /// <summary>
    /// Reads each declared [ModConfig] class from its file in its mod's folder (defaults when the
    /// file is missing) and registers the instance, so the mod's services get it injected.
    /// </summary>
    private void ReadConfigs(DependencyContainerBase container)
    {
        foreach (var (type, fileName) in ModConfigRegistry.Declared)
        {
            var directory = _loaded.FirstOrDefault(loaded => loaded.Assembly == type.Assembly).Mod?.Directory ?? "";
            var path = Path.Combine(directory, fileName);
            var config = File.Exists(path)
                ? JsonSerializer.Deserialize(File.ReadAllText(path), type) ?? Activator.CreateInstance(type)!
                : Activator.CreateInstance(type)!;
            container.Container.RegisterInstance(type, config);
            logger.LogInformation("Read mod config {Config} from {Path}", type.FullName, File.Exists(path) ? path : "defaults");
        }
    }

    /// <summary>The other assemblies in each mod's folder, so what they declare is found by the scans that follow.</summary>
    public void LoadModDependencyAssemblies()
    {
        foreach (var (mod, _) in _loaded)
        {
            foreach (var path in Directory.GetFiles(mod.Directory, "*.dll").Where(path => path != mod.AssemblyPath))
                logger.LogDebug("Loaded dependency {Assembly} of mod {Name}", Load(path).GetName().Name, mod.Name);
        }
    }

    /// <summary>An assembly of the same name already in the context is used rather than loaded twice.</summary>
    private static Assembly Load(string path)
    {
        var name = AssemblyName.GetAssemblyName(path).Name;
        return Context.Assemblies.FirstOrDefault(assembly => assembly.GetName().Name == name)
               ?? Context.LoadFromAssemblyPath(path);
    }
}
