// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using Friflo.Engine.ECS;

namespace BraviLor.Api.Multiplayer.ECS.Components;

/// <summary>
/// Networked components marked as changed, so the replication sends them on its next pass even
/// when their value equals the one it sent last.
/// </summary>
public static class NetworkedComponentMarks
{
    private static readonly HashSet<(Entity Entity, Type Component)> _marked = [];

    /// <summary>An entity without the component has nothing to send, so it is not marked.</summary>
    public static void Mark<T>(this Entity entity) where T : struct, INetworkedComponent
    {
        if (entity.HasComponent<T>())
            _marked.Add((entity, typeof(T)));
    }

    /// <summary>Whether the component was marked on the entity; the mark is cleared, as a send consumes it.</summary>
    internal static bool TakeMark(Entity entity, Type component) => _marked.Remove((entity, component));
}
