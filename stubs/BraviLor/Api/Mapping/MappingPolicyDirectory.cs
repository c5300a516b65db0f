// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using BraviLor.Api.Mapping.Policies.Data;
using BraviLor.Api.Mapping.Policies.Event;
using BraviLor.Api.Mapping.Tags;
using Friflo.Engine.ECS;

namespace BraviLor.Api.Mapping;

/// <summary>
/// Finds a type's policy among the default factories: the first one registered that decides for the
/// type and context makes it, and it is kept for later lookups. A type no factory decides for has no
/// policy, which is a mistake in its declaration, so the lookup throws.
/// </summary>
public class MappingPolicyDirectory : IMappingPolicyDirectory
{
    private readonly Lock _lock = new();
    private readonly List<IMappingDataPolicyFactory> _dataDefaults = [];
    private readonly List<IMappingEventPolicyFactory> _eventDefaults = [];
    private readonly Dictionary<(Type Mapped, Type Context), object> _dataPolicies = [];
    private readonly Dictionary<(Type Mapped, Type Context), object> _eventPolicies = [];

    /// <summary>
    /// Components a mod was let set through the API, by entity: the world's value is the one to keep,
    /// so it goes to the game on the game's next sync of it, instead of the game's own being loaded over it.
    /// </summary>
    private readonly HashSet<(Entity Entity, Type Component)> _setFromApi = [];

    internal void SetFromApi(Entity entity, Type component) => _setFromApi.Add((entity, component));

    internal bool IsSetFromApi(Entity entity, Type component) => _setFromApi.Contains((entity, component));

    /// <summary>Whether the component was set through the API; the game takes the value now, so it is its own after.</summary>
    internal bool TakeSetFromApi(Entity entity, Type component) => _setFromApi.Remove((entity, component));

    public void RegisterDefaultData(IMappingDataPolicyFactory factory)
    {
        lock (_lock)
        {
            _dataDefaults.Add(factory);
        }
    }

    public void RegisterDefaultEvent(IMappingEventPolicyFactory factory)
    {
        lock (_lock)
        {
            _eventDefaults.Add(factory);
        }
    }

    public IMappingDataPolicy<Entity> ForData<TComponent>()
        where TComponent : struct, IMappingContext<Entity>
        => DataPolicy<Entity>(typeof(TComponent));

    public IMappingDataPolicy<TContext> ForData<TComponent, TContext>()
        where TComponent : struct, IMappingContext<TContext>
        => DataPolicy<TContext>(typeof(TComponent));

    public IMappingEventPolicy<Entity> ForEvent<TEvent>()
        where TEvent : struct, IEquatable<TEvent>, IMappingContext<Entity>
        => EventPolicy<Entity>(typeof(TEvent));

    public IMappingEventPolicy<TContext> ForEvent<TEvent, TContext>()
        where TEvent : struct, IEquatable<TEvent>, IMappingContext<TContext>
        where TContext : struct
        => EventPolicy<TContext>(typeof(TEvent));

    /// <summary>The data policy of any mapped type, also one not declared with <see cref="IMappingContext{TContext}"/>.</summary>
    internal IMappingDataPolicy<TContext> DataPolicy<TContext>(Type componentType)
        => Find<IMappingDataPolicyFactory, IMappingDataPolicy<TContext>>(
            _dataPolicies, _dataDefaults, componentType, typeof(TContext), static (f, t) => f.TryCreate<TContext>(t), "data");

    /// <summary>The event policy of any mapped event type, also one not declared with <see cref="IMappingContext{TContext}"/>.</summary>
    internal IMappingEventPolicy<TContext> EventPolicy<TContext>(Type eventType)
        => Find<IMappingEventPolicyFactory, IMappingEventPolicy<TContext>>(
            _eventPolicies, _eventDefaults, eventType, typeof(TContext), static (f, t) => f.TryCreate<TContext>(t), "event");

    private TPolicy Find<TFactory, TPolicy>(
        Dictionary<(Type Mapped, Type Context), object> cache, List<TFactory> factories, Type mapped, Type context,
        Func<TFactory, Type, TPolicy?> create, string kind)
        where TPolicy : class
    {
        lock (_lock)
        {
            var key = (mapped, context);
            if (cache.TryGetValue(key, out var known))
                return (TPolicy)known;

            foreach (var factory in factories)
            {
                if (create(factory, mapped) is { } policy)
                {
                    cache.Add(key, policy);
                    return policy;
                }
            }
        }

        throw new InvalidOperationException(
            $"No {kind} mapping policy decides for {mapped.FullName} with context {context.Name}.");
    }
}
