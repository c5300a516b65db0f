// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
namespace BraviLor.SDK.Services;

/// <summary>
/// Whether a service is enabled. A service owns its switch and reads it; only
/// <see cref="ServiceRegistry"/> turns it, so a service cannot enable itself before it is started.
/// </summary>
public sealed class ServiceSwitch
{
    public bool On { get; internal set; }
}
