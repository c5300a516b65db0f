// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace BraviLor.Native.Logging;

/// <summary>
/// The logger the native-memory code reports through; the host sets it before anything is
/// allocated, so messages about native memory reach the game's log.
/// </summary>
public static class NativeLogging
{
    public static ILogger Logger { get; set; } = NullLogger.Instance;
}
