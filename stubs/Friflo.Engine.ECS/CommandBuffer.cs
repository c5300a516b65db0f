// Part of a stand-in for the Friflo.Engine.ECS library, written from the project's callers.
namespace Friflo.Engine.ECS;

/// <summary>Queues changes to a store, for example while iterating a query, and applies them on Playback.</summary>
public sealed class CommandBuffer
{
    private readonly EntityStore _store;
    private readonly List<int> _deletes = new();

    internal CommandBuffer(EntityStore store) => _store = store;

    public void DeleteEntity(int id) => _deletes.Add(id);

    /// <summary>Applies the queued changes in order, then forgets them. Already deleted entities are skipped.</summary>
    public void Playback()
    {
        foreach (var id in _deletes)
            _store.DeleteEntity(id);
        _deletes.Clear();
    }
}
