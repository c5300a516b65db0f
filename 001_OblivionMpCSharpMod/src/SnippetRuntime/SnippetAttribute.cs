namespace OblivionMpCSharpMod.SnippetRuntime;

/// <summary>
/// Marks a static method as a C# snippet callable from native modules. The
/// attribute's name is the wire name. A trailing <see cref="CancellationToken"/>
/// parameter is mandatory and is excluded from the call signature:
/// <code>
/// [Snippet("AddInts")] public static int AddInts(int a, int b, CancellationToken ct) => a + b;
/// [Snippet("DoThing")] public static void DoThing(string s, CancellationToken ct) { }
/// </code>
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public sealed class SnippetAttribute(string name) : Attribute
{
    /// <summary>The name a snippet is registered and looked up under.</summary>
    public string Name { get; } = name;
}
