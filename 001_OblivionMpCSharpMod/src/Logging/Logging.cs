using Microsoft.Extensions.Logging;

namespace OblivionMpCSharpMod.Logging;

/// <summary>
/// The mod's static log, for code that runs before the container exists (the host's first calls)
/// or that holds no logger of its own. Entries go to the native host like every other logger's.
/// </summary>
internal static class Logging
{
    private static readonly ILogger Logger =
        LoggerFactory.Create(builder => builder.AddProvider(new InteropLoggerProvider())).CreateLogger("C#");

    public static void LogDebug(string message, params object?[] args) => Logger.LogDebug(message, args);

    public static void LogInformation(string message, params object?[] args) => Logger.LogInformation(message, args);

    public static void LogWarning(string message, params object?[] args) => Logger.LogWarning(message, args);

    public static void LogError(string message, params object?[] args) => Logger.LogError(message, args);

    public static void LogError(Exception exception, string message, params object?[] args) =>
        Logger.LogError(exception, message, args);

    public static void LogException(Exception exception, string message, params object?[] args) =>
        Logger.LogError(exception, message, args);
}
