namespace OblivionMpCSharpMod.SnippetRuntime;

/// <summary>
/// How a snippet returns, classified at registration from its CLR return type: inline
/// (<c>void</c> or a value) or through a pumped task (<c>Task</c> or <c>Task&lt;T&gt;</c>).
/// </summary>
internal enum ReturnKind
{
    SyncVoid,
    SyncValue,
    AsyncVoid,
    AsyncValue
}
