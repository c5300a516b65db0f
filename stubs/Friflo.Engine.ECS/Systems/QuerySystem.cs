// Part of a stand-in for the Friflo.Engine.ECS library, written from the project's callers.
namespace Friflo.Engine.ECS.Systems;

/// <summary>
/// A system with a query over the store of the <see cref="SystemRoot"/> it is under. Each update
/// calls <see cref="OnUpdate"/>. <see cref="Filter"/> can be changed at any time, also before the
/// system is added.
/// </summary>
public class QuerySystem : BaseSystem
{
    private ArchetypeQuery? _query;

    protected QuerySystem()
    {
    }

    public QueryFilter Filter { get; } = new();

    public ArchetypeQuery Query => CurrentQuery;

    protected override void OnUpdateGroup() => OnUpdate();

    protected virtual void OnUpdate()
    {
    }

    internal override void SetStore(EntityStore? store)
        => _query = store is null ? null : CreateQuery(store);

    /// <summary>The base query matches all entities; the typed systems narrow it.</summary>
    private protected virtual ArchetypeQuery CreateQuery(EntityStore store) => new(store, [], Filter);

    private protected ArchetypeQuery CurrentQuery
        => _query ?? throw new InvalidOperationException($"{GetType().Name} is not under a SystemRoot, so it has no query.");
}

public class QuerySystem<T1> : QuerySystem
    where T1 : struct, IComponent
{
    protected QuerySystem()
    {
    }

    public new ArchetypeQuery<T1> Query => (ArchetypeQuery<T1>)CurrentQuery;

    private protected override ArchetypeQuery CreateQuery(EntityStore store) => new ArchetypeQuery<T1>(store, Filter);
}

public class QuerySystem<T1, T2> : QuerySystem
    where T1 : struct, IComponent where T2 : struct, IComponent
{
    protected QuerySystem()
    {
    }

    public new ArchetypeQuery<T1, T2> Query => (ArchetypeQuery<T1, T2>)CurrentQuery;

    private protected override ArchetypeQuery CreateQuery(EntityStore store) => new ArchetypeQuery<T1, T2>(store, Filter);
}

public class QuerySystem<T1, T2, T3> : QuerySystem
    where T1 : struct, IComponent where T2 : struct, IComponent where T3 : struct, IComponent
{
    protected QuerySystem()
    {
    }

    public new ArchetypeQuery<T1, T2, T3> Query => (ArchetypeQuery<T1, T2, T3>)CurrentQuery;

    private protected override ArchetypeQuery CreateQuery(EntityStore store)
        => new ArchetypeQuery<T1, T2, T3>(store, Filter);
}

public class QuerySystem<T1, T2, T3, T4> : QuerySystem
    where T1 : struct, IComponent where T2 : struct, IComponent where T3 : struct, IComponent
    where T4 : struct, IComponent
{
    protected QuerySystem()
    {
    }

    public new ArchetypeQuery<T1, T2, T3, T4> Query => (ArchetypeQuery<T1, T2, T3, T4>)CurrentQuery;

    private protected override ArchetypeQuery CreateQuery(EntityStore store)
        => new ArchetypeQuery<T1, T2, T3, T4>(store, Filter);
}

public class QuerySystem<T1, T2, T3, T4, T5> : QuerySystem
    where T1 : struct, IComponent where T2 : struct, IComponent where T3 : struct, IComponent
    where T4 : struct, IComponent where T5 : struct, IComponent
{
    protected QuerySystem()
    {
    }

    public new ArchetypeQuery<T1, T2, T3, T4, T5> Query => (ArchetypeQuery<T1, T2, T3, T4, T5>)CurrentQuery;

    private protected override ArchetypeQuery CreateQuery(EntityStore store)
        => new ArchetypeQuery<T1, T2, T3, T4, T5>(store, Filter);
}

public class QuerySystem<T1, T2, T3, T4, T5, T6> : QuerySystem
    where T1 : struct, IComponent where T2 : struct, IComponent where T3 : struct, IComponent
    where T4 : struct, IComponent where T5 : struct, IComponent where T6 : struct, IComponent
{
    protected QuerySystem()
    {
    }

    public new ArchetypeQuery<T1, T2, T3, T4, T5, T6> Query => (ArchetypeQuery<T1, T2, T3, T4, T5, T6>)CurrentQuery;

    private protected override ArchetypeQuery CreateQuery(EntityStore store)
        => new ArchetypeQuery<T1, T2, T3, T4, T5, T6>(store, Filter);
}
