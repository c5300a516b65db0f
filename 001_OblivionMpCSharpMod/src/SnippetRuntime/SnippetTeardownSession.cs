using OblivionMpCSharpMod;

namespace OblivionMpCSharpMod.SnippetRuntime;

/// <summary>
/// Holds the session-wide teardown scope that snippets register their undo entries against.
/// </summary>
internal static class SnippetTeardownSession
{
    private static TeardownScope? _current;

    /// <summary>
    /// The session-wide teardown scope, created lazily with the mod's logger.
    /// </summary>
    public static TeardownScope Current => _current ?? (_current = new TeardownScope(DI.Instance.Logger));

    /// <summary>
    /// The mod's unload hook: disposes the session scope (running its undo entries in reverse order) and
    /// forgets it, so the next access creates a fresh scope.
    /// </summary>
    public static void DrainForUnload()
    {
        _current?.Dispose();
        // Clearing after Dispose sends later registrations to a fresh scope instead of throwing
        // ObjectDisposedException on the disposed one.
        _current = null;
    }
}
