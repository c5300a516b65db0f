using System;
using System.Buffers;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Loader;
using System.Text.RegularExpressions;
using System.Threading;
using OblivionMpCSharpMod.Logging;

namespace OblivionMpCSharpMod.SnippetRuntime;

internal static class BuiltinManagedSnippets
{
    [Snippet("cs_add")]
    public static int Add(int a, int b, CancellationToken ct) => a + b;

    [Snippet("cs_echo")]
    public static string Echo(string s, CancellationToken ct) => s;

    // Registers an undo onto the current teardown session; each call adds an entry.
    [Snippet("cs_teardown_demo")]
    public static string TeardownDemo(string label, CancellationToken ct)
    {
        SnippetTeardownSession.Current.Add($"demo:{label}", () =>
        {
            Logging.Logging.LogInformation("[SnippetTeardown] undo ran for '{Label}'", label);
        });
        return $"registered undo for {label}";
    }

    [Snippet("cs_live_module")]
    public static string LiveModuleIdentity(CancellationToken ct) => LiveModule.CurrentIdentity();
}

/// <summary>
/// Live-code (hot reload) slice: identifies which generation of this managed
/// library is currently loaded, by module MVID + physical path, versus any
/// superseded copy still loaded. Gen is parsed from the `_v<N>` directory
/// naming convention; the loaded copy with the highest generation is
/// reported as current.
/// </summary>
static class LiveModule
{
    // `…_v<N>/` directory segment. `_v` is not a regex metacharacter, so it
    // needs no escaping.
    static readonly Regex GenerationSegment =
        new(@"_v(\d+)(?=[\\/]|$)", RegexOptions.Compiled);

    /// <summary>
    /// Generation encoded in a package path's last `_v&lt;N&gt;` segment, or -1.
    /// </summary>
    public static int ParseGeneration(string path)
    {
        // Null or empty input gives -1, the same as a path with no generation segment.
        if (string.IsNullOrEmpty(path))
        {
            return -1;
        }

        var matches = GenerationSegment.Matches(path);
        // The last match wins, so "mods/a_v2/b_v5/lib.dll" gives 5. A digit run beyond int range
        // makes int.Parse throw OverflowException.
        return matches.Count == 0
            ? -1
            : int.Parse(matches[matches.Count - 1].Groups[1].Value);
    }

    /// <summary>
    /// Pure selection policy: the candidate whose path encodes the
    /// highest generation.
    /// </summary>
    public static string SelectCurrentPath(System.Collections.Generic.IEnumerable<string> candidatePaths)
    {
        string best = null;
        var bestGeneration = int.MinValue;
        foreach (var candidate in candidatePaths)
        {
            var generation = ParseGeneration(candidate);
            // best == null accepts the first candidate even at -1. Ties keep the earlier
            // candidate. Empty input returns null.
            if (best == null || generation > bestGeneration)
            {
                best = candidate;
                bestGeneration = generation;
            }
        }

        return best;
    }

    /// <summary>Pure formatting of the identity string.</summary>
    public static string Format(int generation, string location, Guid mvid, string alcName) =>
        $"gen={generation}|path={location}|mvid={mvid:N}|alc={alcName ?? "?"}";

    /// <summary>First-class snippet: answers "which gen am I, if any?".</summary>
    public static string CurrentIdentity()
    {
        var self = typeof(LiveModule).Assembly;
        var simpleName = self.GetName().Name;

        // All loaded generations of this exact library (current and any
        // not-yet-unloaded superseded copies).
        var candidates = AppDomain.CurrentDomain.GetAssemblies()
            .Where(a => !a.IsDynamic
                        && a.GetName().Name == simpleName
                        && !string.IsNullOrEmpty(a.Location))
            .ToList();

        var currentPath = SelectCurrentPath(candidates.Select(a => a.Location));
        // Paths are compared case-insensitively. With no candidates, this falls back to the
        // running assembly, whose generation then reads from its own Location.
        var assembly = candidates.FirstOrDefault(a =>
                           string.Equals(a.Location, currentPath, StringComparison.OrdinalIgnoreCase))
                       ?? self;

        // Load context the selected copy lives in.
        var alc = AssemblyLoadContext.GetLoadContext(assembly);

        return Format(
            generation: ParseGeneration(assembly.Location),
            location: assembly.Location,
            mvid: assembly.ManifestModule.ModuleVersionId,
            alcName: alc?.Name);
    }
}
