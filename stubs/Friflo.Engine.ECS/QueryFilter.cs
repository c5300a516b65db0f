// Part of a stand-in for the Friflo.Engine.ECS library, written from the project's callers.
namespace Friflo.Engine.ECS;

/// <summary>Excludes entities from a query by the components they carry.</summary>
public sealed class QueryFilter
{
    private readonly List<int[]> _withoutAll = new();
    private readonly List<int> _withoutAny = new();

    internal QueryFilter()
    {
    }

    /// <summary>Excludes the entities that have all of the given component types.</summary>
    public QueryFilter WithoutAllComponents(in ComponentTypes types)
    {
        if (!types.Indexes.IsEmpty)
            _withoutAll.Add(types.Indexes.ToArray());
        return this;
    }

    /// <summary>Excludes the entities that have any of the given component types.</summary>
    internal void WithoutAnyComponents(in ComponentTypes types)
    {
        foreach (var index in types.Indexes)
            _withoutAny.Add(index);
    }

    internal bool Excludes(EntityStore store, int id)
    {
        foreach (var index in _withoutAny)
        {
            if (store.HasComponent(index, id))
                return true;
        }
        foreach (var set in _withoutAll)
        {
            var hasAll = true;
            foreach (var index in set)
                hasAll &= store.HasComponent(index, id);
            if (hasAll)
                return true;
        }
        return false;
    }
}
