// Part of a stand-in for the BraviLor multiplayer framework, written from the project's callers.
using BraviLor.SDK.Archetypes;

namespace BraviLor.SDK.Entities;

/// <summary>
/// Handlers called for each entity created that carries the observed components. The world raises
/// every entity it creates here; mixins observe at module load.
/// </summary>
public static class CreateHandlerRegistry
{
    private static readonly HandlerList _handlers = new();

    public static void Observe(ComponentSet components, EntityHandler handler) => _handlers.Add(components, handler);

    public static void Raise(EntityHandle entity) => _handlers.Raise(entity);
}

/// <summary>
/// Handlers called for each entity about to be deleted that carries the observed components; the
/// world raises it before the components are gone, so handlers can still read them.
/// </summary>
public static class DeleteHandlerRegistry
{
    private static readonly HandlerList _handlers = new();

    public static void Observe(ComponentSet components, EntityHandler handler) => _handlers.Add(components, handler);

    public static void Raise(EntityHandle entity) => _handlers.Raise(entity);
}

/// <summary>The handlers of one registry, called in registration order.</summary>
internal sealed class HandlerList
{
    private readonly Lock _lock = new();
    private readonly List<(ComponentSet Components, EntityHandler Handler)> _handlers = [];

    public void Add(ComponentSet components, EntityHandler handler)
    {
        lock (_lock)
        {
            _handlers.Add((components, handler));
        }
    }

    public void Raise(EntityHandle entity)
    {
        (ComponentSet Components, EntityHandler Handler)[] handlers;
        lock (_lock)
        {
            handlers = [.. _handlers];
        }
        foreach (var (components, handler) in handlers)
        {
            if (components.IsMatchedBy(entity))
                handler(entity);
        }
    }
}
