/*
 * Tests the managed snippet registry, the conversion of native value slots and the teardown scope.
 * The registry is built over the assemblies of ExampleSnippets and MalformedSnippets, and the
 * malformed ones must stay out of its catalog. Snippets are run by name with typed argument
 * values, either at once through Invoke or step by step through Begin, and the error text of each
 * refused call is checked word for word. The scope test traces the exact undo order.
 */
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging.Abstractions;
using OblivionMpCSharpMod.SnippetRuntime;
using OblivionMpCSharpMod.Snippets;

namespace OblivionMpCSharpMod.Tests.SnippetRuntime;

/// <summary>Snippets of the wrong shapes, which the registry must skip.</summary>
internal static class MalformedSnippets
{
    /// <summary>
    /// Each of the first four differs from a well-formed snippet in one way: it has no
    /// CancellationToken, puts the token before the other parameter, takes a DateTime parameter, or
    /// returns a DateTime. The catalog test expects every "bad_" name to be skipped.
    /// </summary>
    [Snippet("bad_no_token")] public static int NoToken(int a) => a;
    [Snippet("bad_token_first")] public static int TokenFirst(CancellationToken ct, int a) => a;
    [Snippet("bad_param")] public static int BadParam(DateTime d, CancellationToken ct) => 0;
    [Snippet("bad_return")] public static DateTime BadReturn(CancellationToken ct) => default;
    /// <summary>
    /// Two methods share one name. The registry keeps First, so invoking "dup" returns 1.
    /// </summary>
    [Snippet("dup")] public static int First(CancellationToken ct) => 1;
    [Snippet("dup")] public static int Second(CancellationToken ct) => 2;
    /// <summary>
    /// Its exception message comes back as the error text "snippet threw: boom".
    /// </summary>
    [Snippet("throws")] public static int Throws(CancellationToken ct) => throw new InvalidOperationException("boom");
}

public class ManagedSnippetRegistryTests
{
    private static ManagedSnippetRegistry Registry() =>
        new(NullLogger.Instance, typeof(ExampleSnippets).Assembly, typeof(MalformedSnippets).Assembly);

    /// <summary>
    /// Wraps an int as an argument of SnippetType.Int, so Int(6) is (Int, 6).
    /// </summary>
    private static SnippetArgValue Int(int v) => new(SnippetType.Int, v);

    [Fact]
    public void Catalog_lists_the_well_formed_snippets_in_ordinal_order_without_the_token()
    {
        var catalog = Registry().Catalog;
        var names = catalog.Select(d => d.Name).ToList();

        // Comparing the names with their own ordinal sort checks the order without listing the
        // catalog.
        Assert.Equal(names.OrderBy(n => n, StringComparer.Ordinal), names);
        Assert.DoesNotContain(names, n => n.StartsWith("bad_"));
        var mul = catalog.Single(d => d.Name == "cs_mul");
        // The parameters are only a and b; the CancellationToken does not show.
        Assert.Equal([new SnippetParam("a", SnippetType.Int), new SnippetParam("b", SnippetType.Int)], mul.Params);
    }

    [Fact]
    public void A_duplicate_name_keeps_the_first_method()
    {
        var result = Registry().Invoke("dup", [], CancellationToken.None);
        Assert.Equal(1, result.Return!.Value);
    }

    [Fact]
    public void Invoke_runs_a_sync_snippet_and_reports_argument_and_name_errors()
    {
        var registry = Registry();

        Assert.Equal(42, registry.Invoke("cs_mul", [Int(6), Int(7)], CancellationToken.None).Return!.Value);

        var wrongType = registry.Invoke("cs_mul", [Int(6), new SnippetArgValue(SnippetType.Float, 7f)], CancellationToken.None);
        Assert.False(wrongType.Ok);
        Assert.Equal("snippet 'cs_mul' expects (a: int, b: int); got (a: int, b: float): arg 2 'b' is float, expected int",
            wrongType.Error);

        var wrongCount = registry.Invoke("cs_mul", [Int(6), Int(7), Int(8)], CancellationToken.None);
        // The third argument has no declared name, so the message gives it the positional name
        // arg2, counted from zero.
        Assert.Equal("snippet 'cs_mul' expects (a: int, b: int); got 3 args (a: int, b: int, arg2: int)", wrongCount.Error);

        Assert.Equal("unknown snippet 'nope'", registry.Invoke("nope", [], CancellationToken.None).Error);
        Assert.Equal("snippet threw: boom", registry.Invoke("throws", [], CancellationToken.None).Error);
    }

    [Fact]
    public void Invoke_refuses_an_async_snippet()
    {
        var result = Registry().Invoke("cs_async_add", [Int(1), Int(2)], CancellationToken.None);
        Assert.Equal("snippet 'cs_async_add' is async; it must be run through the async execution path", result.Error);
    }

    [Fact]
    public void Begin_runs_an_async_snippet_across_steps()
    {
        var execution = Registry().Begin("cs_async_add", [Int(2), Int(3)], CancellationToken.None);

        var steps = 0;
        // The cap of 100 steps makes a snippet that never completes fail the assertions below
        // instead of hanging the test.
        while (!execution.IsComplete && steps < 100)
        {
            execution.Step();
            steps++;
        }

        Assert.True(steps > 1, "the snippet yields, so it must span several steps");
        Assert.Equal(new SnippetArgValue(SnippetType.Int, 5), execution.Result.Return);
    }

    [Fact]
    public void Cancelling_a_running_snippet_completes_it_as_cancelled()
    {
        using var cts = new CancellationTokenSource();
        var execution = Registry().Begin("cs_async_spin", [], cts.Token);
        // One step starts the spin. It has not finished, so cancelling now hits it mid-run.
        execution.Step();
        Assert.False(execution.IsComplete);

        cts.Cancel();
        // Up to ten more steps give the execution the chance to see the cancelled token and
        // complete.
        for (var i = 0; i < 10 && !execution.IsComplete; i++) execution.Step();

        Assert.Equal("snippet 'cs_async_spin' was cancelled", execution.Result.Error);
    }
}

public class SnippetInteropTests
{
    [Fact]
    public void A_string_slot_is_read_by_length_and_numeric_returns_round_trip()
    {
        var utf8 = Marshal.StringToCoTaskMemUTF8("héllo world");
        try
        {
            // StrLen counts UTF-8 bytes: h, é (two bytes), l, l and o make 6. Only "héllo" is
            // read, and the rest of the buffer is ignored.
            var slot = new SnippetValueNative { Type = (byte)SnippetType.WString, Str = utf8, StrLen = 6 };
            Assert.Equal(new SnippetArgValue(SnippetType.WString, "héllo"), SnippetInterop.ToManaged(slot));
        }
        finally
        {
            // The buffer is freed in finally, so a failed assertion does not leak it.
            Marshal.FreeCoTaskMem(utf8);
        }

        var ret = new SnippetValueNative();
        // 1L << 40 does not fit in 32 bits, so an equal round trip shows that the long is kept
        // whole.
        SnippetInterop.WriteNumericReturn(ref ret, new SnippetArgValue(SnippetType.Long, 1L << 40));
        Assert.Equal(new SnippetArgValue(SnippetType.Long, 1L << 40), SnippetInterop.ToManaged(ret));

        // A string value is not numeric, so it is refused; a type byte of 99 is expected to be
        // refused as out of range.
        Assert.Throws<ArgumentException>(() =>
            SnippetInterop.WriteNumericReturn(ref ret, new SnippetArgValue(SnippetType.WString, "x")));
        Assert.Throws<ArgumentOutOfRangeException>(() =>
            SnippetInterop.ToManaged(new SnippetValueNative { Type = 99 }));
    }
}

public class TeardownScopeTests
{
    [Fact]
    public void Dispose_undoes_in_reverse_and_a_repeated_key_undoes_the_previous_entry_first()
    {
        var log = new List<string>();
        var scope = new TeardownScope(NullLogger.Instance);
        scope.Add("a", () => log.Add("a1"));
        scope.Add(() => throw new InvalidOperationException("undo fails"));
        scope.Add(() => log.Add("b"));
        // Adding key "a" again runs the earlier undo at once, which is why the log already holds
        // a1. The new undo takes over that entry's slot.
        scope.Add("a", () => log.Add("a2"));

        Assert.Equal(["a1"], log);

        // Dispose undoes in reverse order: b runs first, then the throwing undo fails without
        // stopping the rest, then a2 runs from the first slot. The second Dispose runs nothing
        // again.
        scope.Dispose();
        scope.Dispose();

        Assert.Equal(["a1", "b", "a2"], log);
        // Once disposed, the scope refuses any further undo.
        Assert.Throws<ObjectDisposedException>(() => scope.Add(() => { }));
    }
}
