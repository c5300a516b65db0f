namespace OblivionMpCSharpMod.SnippetRuntime;

/// <summary>
/// The outcome of a snippet call: either a return value, or an error message.
/// </summary>
/// <param name="Ok">True when the snippet call succeeded.</param>
/// <param name="Error">The error message, or null on success.</param>
/// <param name="Return">The snippet's return value; null on error.</param>
internal sealed record SnippetCallResult(bool Ok, string? Error, SnippetArgValue? Return)
{
    /// <summary>
    /// Failure leaves Return null and Success leaves Error null, so Ok decides which field is
    /// meaningful.
    /// </summary>
    public static SnippetCallResult Failure(string error) => new(false, error, null);

    public static SnippetCallResult Success(SnippetArgValue ret) => new(true, null, ret);
}
