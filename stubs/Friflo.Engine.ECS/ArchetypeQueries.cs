// Part of a stand-in for the Friflo.Engine.ECS library, written from the project's callers.
using Friflo.Engine.ECS.Query;

namespace Friflo.Engine.ECS;

public sealed class ArchetypeQuery<T1> : Query<T1>
    where T1 : struct, IComponent
{
    internal ArchetypeQuery(EntityStore store, QueryFilter filter) : base(store, filter)
    {
    }

    /// <summary>The matching entities as chunks; here one chunk holds them all.</summary>
    public IEnumerable<Chunks<T1>> Chunks
    {
        get
        {
            // Friflo.Engine.ECS gives one chunk per matching archetype; this stub merges them, so
            // chunk loops see every entity at once.
            var entities = CollectEntities();
            if (entities.Count > 0)
                yield return new Chunks<T1>(entities);
        }
    }

    /// <summary>Excludes the entities that have any of the given component types.</summary>
    public ArchetypeQuery<T1> WithoutAnyComponents(in ComponentTypes types)
    {
        Filter.WithoutAnyComponents(types);
        return this;
    }
}

public sealed class ArchetypeQuery<T1, T2> : Query<T1, T2>
    where T1 : struct, IComponent where T2 : struct, IComponent
{
    internal ArchetypeQuery(EntityStore store, QueryFilter filter) : base(store, filter)
    {
    }
}

public sealed class ArchetypeQuery<T1, T2, T3> : Query<T1, T2, T3>
    where T1 : struct, IComponent where T2 : struct, IComponent where T3 : struct, IComponent
{
    internal ArchetypeQuery(EntityStore store, QueryFilter filter) : base(store, filter)
    {
    }
}

public sealed class ArchetypeQuery<T1, T2, T3, T4> : Query<T1, T2, T3, T4>
    where T1 : struct, IComponent where T2 : struct, IComponent where T3 : struct, IComponent
    where T4 : struct, IComponent
{
    internal ArchetypeQuery(EntityStore store, QueryFilter filter) : base(store, filter)
    {
    }
}

public sealed class ArchetypeQuery<T1, T2, T3, T4, T5> : Query<T1, T2, T3, T4, T5>
    where T1 : struct, IComponent where T2 : struct, IComponent where T3 : struct, IComponent
    where T4 : struct, IComponent where T5 : struct, IComponent
{
    internal ArchetypeQuery(EntityStore store, QueryFilter filter) : base(store, filter)
    {
    }
}

public sealed class ArchetypeQuery<T1, T2, T3, T4, T5, T6> : Query<T1, T2, T3, T4, T5, T6>
    where T1 : struct, IComponent where T2 : struct, IComponent where T3 : struct, IComponent
    where T4 : struct, IComponent where T5 : struct, IComponent where T6 : struct, IComponent
{
    internal ArchetypeQuery(EntityStore store, QueryFilter filter) : base(store, filter)
    {
    }
}
