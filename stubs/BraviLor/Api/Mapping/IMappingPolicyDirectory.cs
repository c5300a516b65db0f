// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using BraviLor.Api.Mapping.Policies.Data;
using BraviLor.Api.Mapping.Policies.Event;
using BraviLor.Api.Mapping.Tags;
using Friflo.Engine.ECS;

namespace BraviLor.Api.Mapping;

/// <summary>The mapping policy of each mapped component and game event type.</summary>
public interface IMappingPolicyDirectory
{
    IMappingDataPolicy<Entity> ForData<TComponent>()
        where TComponent : struct, IMappingContext<Entity>;

    IMappingDataPolicy<TContext> ForData<TComponent, TContext>()
        where TComponent : struct, IMappingContext<TContext>;

    IMappingEventPolicy<Entity> ForEvent<TEvent>()
        where TEvent : struct, IEquatable<TEvent>, IMappingContext<Entity>;

    IMappingEventPolicy<TContext> ForEvent<TEvent, TContext>()
        where TEvent : struct, IEquatable<TEvent>, IMappingContext<TContext>
        where TContext : struct;
}
