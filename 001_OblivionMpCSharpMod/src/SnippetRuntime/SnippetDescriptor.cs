namespace OblivionMpCSharpMod.SnippetRuntime;

/// <summary>One snippet parameter: its wire name and primitive type. The trailing
/// <see cref="CancellationToken"/> is mandatory and not modelled here because it
/// isn't marshalled.</summary>
internal sealed record SnippetParam(string Name, SnippetType Type);

/// <summary>A registered snippet's wire call signature (its declared params, not
/// including the mandatory trailing token).</summary>
internal sealed record SnippetDescriptor(string Name, IReadOnlyList<SnippetParam> Params);

/// <summary>A typed argument or return value.</summary>
internal sealed record SnippetArgValue(SnippetType Type, object? Value);
