using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using OblivionMpCSharpMod.SnippetRuntime;

namespace OblivionMpCSharpMod.Snippets;

/// Example snippets to manually test agent behavior (routing, logs, watchdog, streaming).
public static class ExampleSnippets
{
    /// Sync: multiply two ints.
    [Snippet("cs_mul")]
    public static int Mul(int a, int b, CancellationToken ct) => a * b;

    /// Async: add two ints with a few checkpoints so work spans Tick iterations.
    [Snippet("cs_async_add")]
    public static async Task<int> AsyncAdd(int a, int b, CancellationToken ct)
    {
        // Each Yield returns control before the sum is computed, so the result arrives only after
        // three resumptions.
        for (var i = 0; i < 3; i++)
            await Task.Yield();
        return a + b;
    }

    /// Long-running async probe for watchdog/timeout verification (spins until cancelled).
    [Snippet("cs_async_spin")]
    public static async Task<int> AsyncSpin(CancellationToken ct)
    {
        while (true)
        {
            // This is the only exit: the loop ends by throwing OperationCanceledException once the
            // token is cancelled, so the task never completes normally.
            ct.ThrowIfCancellationRequested();
            await Task.Yield();
        }
    }

    /// Fast-fail diagnostics e2e: immediately terminates the process via
    /// Environment.FailFast with no orderly shutdown. Exists to exercise the
    /// crash/debugger path end-to-end; not useful in normal sessions.
    [Snippet("cs_crash")]
    public static int Crash(CancellationToken ct)
    {
        // FailFast ends the process at once, so no finally blocks, finalizers or cancellation
        // handling run, and the caller never sees a result or exception.
        Environment.FailFast("deliberate crash snippet (cs_crash) for debugger e2e");
        return 0; // unreachable
    }
}

/// Returns the "GameAgentMarker" assembly metadata value, or an empty string if absent.
public static class GameAgentSnippets
{
    /// <summary>
    /// FirstOrDefault takes the first matching key if several are stamped; a missing key or null
    /// value yields "".
    /// </summary>
    [Snippet("ga_build_marker")]
    public static string BuildMarker(CancellationToken ct)
        => typeof(GameAgentSnippets).Assembly.GetCustomAttributes(typeof(AssemblyMetadataAttribute), inherit: false)
               .OfType<AssemblyMetadataAttribute>()
               .FirstOrDefault(a => a.Key == "GameAgentMarker")?.Value ?? "";
}
