using System.Reflection;
using Microsoft.Extensions.Logging;

namespace OblivionMpCSharpMod.Utils;

/// <summary>
/// Safely enumerates the types of an assembly for the scan-at-startup
/// services the mod builds (platform support registry, the scope's type
/// index, the component registry, and the handler / syncer factories).
///
/// <see cref="Assembly.GetTypes"/> throws <see cref="ReflectionTypeLoadException"/>
/// whenever ANY type in the assembly can't be loaded. That is routine here,
/// because the game folder this mod is injected into still carries DLLs from
/// older mod builds (a stale OblivionMP.RelayServer.Client.Oblivion.dll, say)
/// that no longer match the interfaces the current mod DLLs reference, so
/// every registration would fail outright and the mod would publish nothing.
/// Scanning the types that do load is fine: those unreadable types are
/// foreign and could never implement ours.
/// </summary>
internal static class AssemblyTypes
{
    /// <summary>
    /// The "&lt;unnamed assembly&gt;" fallback only feeds the log message.
    /// </summary>
    public static IReadOnlyList<Type> Loadable(this Assembly assembly, ILogger logger) =>
        Loadable(assembly.GetTypes, assembly.GetName().Name ?? "<unnamed assembly>", logger);

    /// <summary>
    /// Takes the type lookup as a delegate, so any Func&lt;Type[]&gt; can drive the failure path.
    /// Exceptions other than ReflectionTypeLoadException propagate.
    /// </summary>
    internal static IReadOnlyList<Type> Loadable(
        Func<Type[]> getTypes,
        string assemblyName,
        ILogger logger)
    {
        try
        {
            return getTypes();
        }
        catch (ReflectionTypeLoadException ex)
        {
            // Null loader exceptions are dropped and duplicate messages merged, so each distinct
            // reason is logged once.
            var reasons = ex.LoaderExceptions
                .Where(e => e != null)
                .Select(e => e!.Message)
                .Distinct()
                .ToList();

            logger.LogError(ex,
                "Assembly {Assembly} is partly unreadable, so only the {Loaded} of {Total} types that loaded are scanned. Usually a stale DLL in the game folder: {Reasons}",
                assemblyName,
                ex.Types.Count(t => t is not null),
                ex.Types.Length,
                string.Join(" | ", reasons));

            // ex.Types holds null in the slots of types that failed to load. Dropping them makes
            // the result length equal the logged Loaded count.
            return ex.Types.Where(t => t is not null).Cast<Type>().ToList();
        }
    }
}
