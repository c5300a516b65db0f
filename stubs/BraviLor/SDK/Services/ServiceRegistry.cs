// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using DryIoc;
using Microsoft.Extensions.Logging;

namespace BraviLor.SDK.Services;

/// <summary>
/// The services of the mods, declared from their module initializers before the container exists
/// and started together once it does. Services are started in ascending order, then in the order
/// they were declared.
/// </summary>
public static class ServiceRegistry
{
    private static readonly Lock _lock = new();
    private static readonly List<Entry> _entries = [];

    /// <summary>A service that is started with the others and then only kept alive: it is never updated.</summary>
    public static void Hold<T>() where T : class, IService => Add(new Entry(typeof(T), 0, null, null));

    /// <summary>
    /// An updating service. <paramref name="enabledWhen"/> decides at start whether it is switched on
    /// (on when null); <paramref name="create"/> makes it (resolved from the container when null).
    /// </summary>
    public static void Register<T>(int order, Func<bool>? enabledWhen, Func<IResolver, T>? create)
        where T : class, IUpdatingService
        => Add(new Entry(typeof(T), order, enabledWhen, create));

    /// <summary>
    /// Switches every declared service on (or off, as its condition says) and starts those that are
    /// on. It may run again, e.g. after a level reload: instances are kept, so a service is started
    /// again rather than made anew. Returns how many services are on.
    /// </summary>
    public static int StartAll(IResolver resolver)
    {
        Entry[] entries;
        lock (_lock)
        {
            entries = [.. _entries.OrderBy(e => e.Order)];
        }

        var on = 0;
        foreach (var entry in entries)
        {
            var service = entry.Instance ??= (IService)(entry.Create?.Invoke(resolver) ?? resolver.Resolve(entry.Type)!);
            var enabled = entry.EnabledWhen?.Invoke() ?? true;
            if (service.Switch.On != enabled)
            {
                service.Switch.On = enabled;
                service.Switched(enabled);
            }

            if (!enabled)
                continue;
            if (service is IStartedService started)
                started.Start();
            on++;
        }

        return on;
    }

    /// <summary>
    /// Updates each updating service that is on, in start order. A service that throws is logged
    /// and the others are still updated.
    /// </summary>
    internal static void UpdateAll(in UpdateTime time, ILogger logger)
    {
        Entry[] entries;
        lock (_lock)
        {
            entries = [.. _entries.OrderBy(e => e.Order)];
        }

        foreach (var entry in entries)
        {
            if (entry.Instance is not IUpdatingService { Switch.On: true } service)
                continue;
            try
            {
                service.Update(time);
            }
            catch (Exception e)
            {
                logger.LogError(e, "Service {Service} failed to update", entry.Type.Name);
            }
        }
    }

    private static void Add(Entry entry)
    {
        lock (_lock)
        {
            _entries.Add(entry);
        }
    }

    private sealed class Entry(Type type, int order, Func<bool>? enabledWhen, Func<IResolver, object>? create)
    {
        public Type Type { get; } = type;
        public int Order { get; } = order;
        public Func<bool>? EnabledWhen { get; } = enabledWhen;
        public Func<IResolver, object>? Create { get; } = create;
        public IService? Instance { get; set; }
    }
}
