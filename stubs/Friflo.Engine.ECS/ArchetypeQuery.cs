// Part of a stand-in for the Friflo.Engine.ECS library, written from the project's callers.
namespace Friflo.Engine.ECS;

/// <summary>
/// Matches the entities that have all the query's component types and are not excluded by its
/// filter. Each iteration takes the matching entities when it starts, in id order.
/// </summary>
public class ArchetypeQuery
{
    private readonly int[] _required;

    internal ArchetypeQuery(EntityStore store, int[] required, QueryFilter filter)
    {
        Store = store;
        _required = required;
        Filter = filter;
    }

    internal EntityStore Store { get; }

    internal QueryFilter Filter { get; }

    public QueryEntities Entities => new(this);

    internal bool Matches(int id)
    {
        if (!Store.IsAlive(id))
            return false;
        foreach (var index in _required)
        {
            if (!Store.HasComponent(index, id))
                return false;
        }
        return !Filter.Excludes(Store, id);
    }

    internal List<int> CollectIds()
    {
        var ids = new List<int>();
        ComponentPool? smallest = null;
        foreach (var index in _required)
        {
            var pool = Store.PoolOrNull(index);
            if (pool is null || pool.Count == 0)
                return ids;
            if (smallest is null || pool.Count < smallest.Count)
                smallest = pool;
        }
        if (smallest is null)
            Store.CopyAliveIds(ids);
        else
            smallest.CopyIds(ids);
        ids.RemoveAll(id => !Matches(id));
        ids.Sort();
        return ids;
    }

    internal List<Entity> CollectEntities()
    {
        var ids = CollectIds();
        var entities = new List<Entity>(ids.Count);
        foreach (var id in ids)
            entities.Add(new Entity(Store, id));
        return entities;
    }
}

/// <summary>The entities of a query.</summary>
public readonly struct QueryEntities
{
    private readonly ArchetypeQuery _query;

    internal QueryEntities(ArchetypeQuery query) => _query = query;

    /// <summary>A copy of the matching entities, safe to keep while the store changes.</summary>
    public List<Entity> ToEntityList() => _query.CollectEntities();

    public List<Entity>.Enumerator GetEnumerator() => ToEntityList().GetEnumerator();
}
