// Part of a stand-in for the Friflo.Engine.ECS library, written from the project's callers.
namespace Friflo.Engine.ECS.Systems;

/// <summary>Updates its child systems in the order they were added.</summary>
public class SystemGroup : BaseSystem
{
    private readonly List<BaseSystem> _children = new();
    private EntityStore? _store;

    public void Add(BaseSystem system)
    {
        ArgumentNullException.ThrowIfNull(system);
        if (system is SystemRoot)
            throw new InvalidOperationException("A SystemRoot cannot be added to a group.");
        if (system.ParentGroup is not null)
            throw new InvalidOperationException($"{system.GetType().Name} is already in a group.");
        for (BaseSystem? node = this; node is not null; node = node.ParentGroup)
        {
            if (node == system)
                throw new InvalidOperationException("A group cannot be added to itself or to one of its children.");
        }
        _children.Add(system);
        system.ParentGroup = this;
        system.SetStore(_store);
    }

    public List<BaseSystem>.Enumerator GetEnumerator() => _children.GetEnumerator();

    protected override void OnUpdateGroup()
    {
        // By index, so a system added during the update does not break the loop.
        for (var i = 0; i < _children.Count; i++)
            _children[i].Update(Tick);
    }

    internal override void SetStore(EntityStore? store)
    {
        _store = store;
        foreach (var child in _children)
            child.SetStore(store);
    }
}
