using System.Reflection;
using BraviLor.Api.Async;
using Microsoft.Extensions.Logging;
using OblivionMpCSharpMod.Utils;

namespace OblivionMpCSharpMod.SnippetRuntime;

/// <summary>
/// Discovers and invokes C# snippets. A snippet is any static method (public or
/// not) marked with <see cref="SnippetAttribute"/>, in any loadable type of any
/// scanned assembly, with the shape:
/// <code>
/// [Snippet("Add")] public static float Add(float a, float b, CancellationToken ct)
/// [Snippet("Log")] public static Task  Log(string msg, CancellationToken ct)        // Task&lt;T&gt; also ok
/// </code>
/// The attribute's name is the wire name. The trailing <see cref="CancellationToken"/>
/// is mandatory and is excluded from the call signature, because it isn't marshalled.
/// At registration, the remaining parameters and the return type are mapped to the
/// fixed primitive set. Invocation is reflection-based.
///
/// Sync snippets (void / value-returning) are invoked inline on the calling thread.
/// Async snippets (<c>Task</c> / <c>Task&lt;T&gt;</c>) are started inside a
/// <see cref="BraviLor.Api.Async.PumpedSynchronizationContext"/>. Their task is then
/// handed to a <see cref="ManagedSnippetExecution"/>.
/// </summary>
internal sealed class ManagedSnippetRegistry
{
    private readonly ILogger _logger;

    /// <summary>
    /// The ordinal comparer makes snippet names case-sensitive, and Catalog lists entries in
    /// ordinal name order rather than in discovery order.
    /// </summary>
    private readonly SortedDictionary<string, Entry> _entries = new(StringComparer.Ordinal);

    public ManagedSnippetRegistry(ILogger logger, params Assembly[] scanAssemblies)
    {
        _logger = logger;
        // With no assemblies passed, only this runtime's own assembly is scanned.
        var roots = scanAssemblies.Length > 0 ? scanAssemblies : [typeof(ManagedSnippetRegistry).Assembly];
        foreach (var asm in roots) Scan(asm);
    }

    /// <summary>The registered surface, for diagnostics. One entry per snippet.</summary>
    public IReadOnlyList<SnippetDescriptor> Catalog =>
        _entries.Values
            .Select(e => new SnippetDescriptor(
                e.Method.GetCustomAttribute<SnippetAttribute>()!.Name, e.Params))
            .ToList();

    public int Count => _entries.Count;

    // ---- registration --------------------------------------------------

    private void Scan(Assembly assembly)
    {
        foreach (var t in AssemblyTypes.Loadable(assembly, _logger))
        {
            foreach (var m in t.GetMethods(
                         BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic))
            {
                var attr = m.GetCustomAttribute<SnippetAttribute>();
                if (attr is null) continue;

                if (!TryBuildParams(m, out var ps, out var why))
                {
                    _logger.LogWarning("Skipping snippet '{Name}' ({Method}): {Why}",
                        attr.Name, m.Name, why);
                    continue;
                }
                if (!TryClassifyReturn(m, out var kind, out var resultType, out why))
                {
                    _logger.LogWarning("Skipping snippet '{Name}' ({Method}): {Why}",
                        attr.Name, m.Name, why);
                    continue;
                }
                // This check comes after both shape checks, so a method that fails validation
                // never claims a name; a later valid method with the same name still registers.
                if (_entries.ContainsKey(attr.Name))
                {
                    _logger.LogWarning("Duplicate snippet name '{Name}' ({Method}); keeping the first.",
                        attr.Name, m.Name);
                    continue;
                }

                _entries[attr.Name] = new Entry(m, ps, kind, resultType);
                _logger.LogInformation("Registered C# snippet '{Name}' ({Count} param(s)).",
                    attr.Name, ps.Count);
            }
        }
    }

    private static bool TryBuildParams(
        MethodInfo method, out IReadOnlyList<SnippetParam> ps, out string why)
    {
        var list = new List<SnippetParam>();
        var parameters = method.GetParameters();
        // A method with no parameters is rejected here too, since it cannot end in the mandatory
        // token.
        if (parameters.Length == 0 ||
            parameters[^1].ParameterType != typeof(CancellationToken))
        {
            ps = list;
            why = "must declare a trailing CancellationToken parameter";
            return false;
        }

        for (int i = 0; i < parameters.Length - 1; i++)
        {
            var p = parameters[i];
            // The last parameter is excluded from this loop, so any token found here sits before
            // another parameter and is rejected.
            if (p.ParameterType == typeof(CancellationToken))
            {
                ps = list;
                why = "CancellationToken must be the last parameter";
                return false;
            }
            if (!TryMapType(p.ParameterType, out var t))
            {
                ps = list;
                why = $"unsupported parameter type '{p.ParameterType.Name}'";
                return false;
            }
            // Parameter names can be null in metadata; the fallback uses the current position,
            // because every earlier iteration added one entry, so the third parameter becomes
            // "arg2".
            list.Add(new SnippetParam(p.Name ?? $"arg{list.Count}", t));
        }
        ps = list;
        why = null!;
        return true;
    }

    /// <summary>Classifies the return shape (void/Task, value/Task&lt;T&gt;)
    /// and the mapped result type where applicable.</summary>
    private static bool TryClassifyReturn(
        MethodInfo method, out ReturnKind kind, out SnippetType resultType, out string why)
    {
        var ret = method.ReturnType;
        // Float is only a placeholder; ResultType is read only for SyncValue and AsyncValue
        // entries.
        resultType = SnippetType.Float;
        why = null!;

        if (ret == typeof(void)) { kind = ReturnKind.SyncVoid; return true; }
        if (ret == typeof(Task)) { kind = ReturnKind.AsyncVoid; return true; }

        // Task<T> derives from Task but is not equal to typeof(Task), so it needs its own check;
        // any other awaitable falls through and is rejected as an unsupported return type.
        if (ret.IsGenericType && ret.GetGenericTypeDefinition() == typeof(Task<>))
        {
            var inner = ret.GetGenericArguments()[0];
            if (!TryMapType(inner, out resultType))
            {
                kind = ReturnKind.SyncVoid;
                why = $"unsupported async return type 'Task<{inner.Name}>'";
                return false;
            }
            kind = ReturnKind.AsyncValue;
            return true;
        }

        if (TryMapType(ret, out resultType)) { kind = ReturnKind.SyncValue; return true; }

        kind = ReturnKind.SyncVoid;
        why = $"unsupported return type '{ret.Name}'";
        return false;
    }

    /// <summary>Maps a supported CLR type to the wire primitive. Returns false
    /// for anything else (structs, objects, returning nothing, …).</summary>
    private static bool TryMapType(Type t, out SnippetType type)
    {
        if (t == typeof(float)) { type = SnippetType.Float; return true; }
        if (t == typeof(double)) { type = SnippetType.Double; return true; }
        if (t == typeof(int)) { type = SnippetType.Int; return true; }
        if (t == typeof(long)) { type = SnippetType.Long; return true; }
        if (t == typeof(bool)) { type = SnippetType.Bool; return true; }
        if (t == typeof(string)) { type = SnippetType.WString; return true; }
        if (t == typeof(IntPtr) || t == typeof(nint)) { type = SnippetType.Ptr; return true; }
        type = SnippetType.Float;
        return false;
    }

    // ---- invocation ----------------------------------------------------

    /// <summary>Invokes a synchronous snippet. The trailing CancellationToken is
    /// appended; void-returning snippets yield a null result. Exceptions are
    /// captured into a failure result so a faulty snippet never takes the plugin
    /// down.</summary>
    public SnippetCallResult Invoke(
        string name, IReadOnlyList<SnippetArgValue> args, CancellationToken cancellationToken)
    {
        if (!_entries.TryGetValue(name, out var entry))
            return SnippetCallResult.Failure($"unknown snippet '{name}'");
        // Async entries are refused before argument validation, so a caller learns about the wrong
        // entry point even when its arguments also mismatch.
        if (entry.Kind is ReturnKind.AsyncVoid or ReturnKind.AsyncValue)
            return SnippetCallResult.Failure(
                $"snippet '{name}' is async; it must be run through the async execution path");

        var mismatch = Validate(name, entry.Params, args);
        if (mismatch is not null) return SnippetCallResult.Failure(mismatch);

        try
        {
            // Only exceptions thrown inside the snippet arrive wrapped in
            // TargetInvocationException and become failures; anything else Invoke throws
            // propagates to the caller.
            var result = entry.Method.Invoke(null, BuildClrArgs(entry, args, cancellationToken));
            return entry.Kind == ReturnKind.SyncVoid
                ? SnippetCallResult.Success(null)
                : SnippetCallResult.Success(new SnippetArgValue(entry.ResultType, result));
        }
        catch (TargetInvocationException tie)
        {
            // The inner exception carries the snippet's own message; the wrapper is kept only if
            // no inner exception is present.
            var inner = tie.InnerException ?? tie;
            _logger.LogWarning(inner, "Snippet '{Name}' threw", name);
            return SnippetCallResult.Failure($"snippet threw: {inner.Message}");
        }
    }

    /// <summary>Starts an async-capable snippet and returns an execution handle.
    /// Sync snippets complete inline (no pump); async snippets are started in a pumped
    /// context and finish later via <see cref="ManagedSnippetExecution"/>.</summary>
    public ManagedSnippetExecution Begin(
        string name, IReadOnlyList<SnippetArgValue> args, CancellationToken cancellationToken)
    {
        if (!_entries.TryGetValue(name, out var entry))
            return ManagedSnippetExecution.Completed(
                SnippetCallResult.Failure($"unknown snippet '{name}'"));
        var mismatch = Validate(name, entry.Params, args);
        if (mismatch is not null)
            return ManagedSnippetExecution.Completed(SnippetCallResult.Failure(mismatch));

        // Arguments are built once, after validation, and shared by both the sync and async paths.
        var clrArgs = BuildClrArgs(entry, args, cancellationToken);

        if (entry.Kind is ReturnKind.SyncVoid or ReturnKind.SyncValue)
        {
            try
            {
                var result = entry.Method.Invoke(null, clrArgs);
                return ManagedSnippetExecution.Completed(entry.Kind == ReturnKind.SyncVoid
                    ? SnippetCallResult.Success(null)
                    : SnippetCallResult.Success(new SnippetArgValue(entry.ResultType, result)));
            }
            catch (TargetInvocationException tie)
            {
                var inner = tie.InnerException ?? tie;
                _logger.LogWarning(inner, "Snippet '{Name}' threw", name);
                return ManagedSnippetExecution.Completed(
                    SnippetCallResult.Failure($"snippet threw: {inner.Message}"));
            }
        }

        // Async: the snippet is started inside a pumped synchronization context.
        var pump = new PumpedSynchronizationContext(_logger);
        Task? task = null;
        Exception? startException = null;
        pump.Start(() =>
        {
            // The cast holds because only AsyncVoid and AsyncValue entries reach this point, and
            // both were classified from a Task or Task<T> return type.
            try { task = (Task)entry.Method.Invoke(null, clrArgs)!; }
            catch (TargetInvocationException tie) { startException = tie.InnerException ?? tie; }
        });
        if (startException is not null)
        {
            _logger.LogWarning(startException, "Snippet '{Name}' threw", name);
            return ManagedSnippetExecution.Completed(
                SnippetCallResult.Failure($"snippet threw: {startException.Message}"));
        }

        return new ManagedSnippetExecution(name, pump, task!, entry.Kind, entry.ResultType, _logger);
    }

    /// <summary>CLR arg array: the script-supplied args followed by the trailing token.</summary>
    private static object?[] BuildClrArgs(
        Entry entry, IReadOnlyList<SnippetArgValue> args, CancellationToken cancellationToken)
    {
        // Validate has already matched args.Count to the declared parameter count, so the token
        // lands in the method's final slot: Add(a, b, ct) gets a 3-element array with the token at
        // index 2.
        var clrArgs = new object?[args.Count + 1];
        for (int i = 0; i < args.Count; i++) clrArgs[i] = args[i].Value;
        clrArgs[args.Count] = cancellationToken;
        return clrArgs;
    }

    private static string TypeToken(SnippetType t) => t switch
    {
        SnippetType.Float => "float",
        SnippetType.Double => "double",
        SnippetType.Int => "int",
        SnippetType.Long => "long",
        SnippetType.Bool => "bool",
        SnippetType.WString => "wstring",
        SnippetType.Ptr => "ptr",
        _ => "?"
    };

    /// <summary>e.g. "(a: float, b: float)".</summary>
    private static string ExpectedSignature(IReadOnlyList<SnippetParam> ps) =>
        "(" + string.Join(", ", ps.Select(p => $"{p.Name}: {TypeToken(p.Type)}")) + ")";

    /// <summary>Renders the supplied types the same way, matched positionally to the
    /// expected names (falling back to "argN" for a surplus arg).</summary>
    private static string GotSignature(
        IReadOnlyList<SnippetParam> expected, IReadOnlyList<SnippetArgValue> got)
    {
        var parts = new List<string>(got.Count);
        for (int i = 0; i < got.Count; i++)
        {
            // Surplus arguments have no declared name: expecting 2 and getting 3 renders the third
            // as "arg2".
            var n = i < expected.Count ? expected[i].Name : $"arg{i}";
            parts.Add($"{n}: {TypeToken(got[i].Type)}");
        }
        return "(" + string.Join(", ", parts) + ")";
    }

    /// <summary>Null when the supplied args match the snippet's declared parameters
    /// (same count, same types, in order);
    /// otherwise a human-readable "expected (...), got (...)" description.</summary>
    private static string? Validate(
        string name, IReadOnlyList<SnippetParam> expected, IReadOnlyList<SnippetArgValue> got)
    {
        // The count is checked first so the type loop below can index both lists safely.
        if (got.Count != expected.Count)
            return $"snippet '{name}' expects {ExpectedSignature(expected)}; " +
                   $"got {got.Count} args {GotSignature(expected, got)}";
        for (int i = 0; i < expected.Count; i++)
            if (got[i].Type != expected[i].Type)
                return $"snippet '{name}' expects {ExpectedSignature(expected)}; " +
                       $"got {GotSignature(expected, got)}: arg {i + 1} '{expected[i].Name}' is " +
                       $"{TypeToken(got[i].Type)}, expected {TypeToken(expected[i].Type)}";
        return null;
    }

    private sealed record Entry(
        MethodInfo Method, IReadOnlyList<SnippetParam> Params,
        ReturnKind Kind, SnippetType ResultType);
}
