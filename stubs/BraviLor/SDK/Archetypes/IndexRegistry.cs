// Part of a stand-in for the BraviLor multiplayer framework, written from the project's callers.
using BraviLor.Api.ECS.Worlds;
using Friflo.Engine.ECS;

namespace BraviLor.SDK.Archetypes;

/// <summary>
/// Which component holds the key a shape is indexed by, e.g. the mapping component holding a
/// mapped actor's pawn address. Shapes register at module load.
/// </summary>
public static class IndexRegistry
{
    private static readonly Lock _lock = new();
    private static readonly Dictionary<(Type Shape, Type Key), Type> _keyComponents = [];
    private static readonly Dictionary<(Type Shape, Type Key), Func<Entity, object?>> _keyReaders = [];

    public static void Register<TShape, TKey, TComponent>()
        where TShape : struct, IIndexed<TKey>
        where TComponent : struct, IComponent
    {
        lock (_lock)
        {
            _keyComponents.TryAdd((typeof(TShape), typeof(TKey)), typeof(TComponent));
            // The key is the component's field of the key's type.
            var field = typeof(TComponent).GetFields().First(field => field.FieldType == typeof(TKey));
            _keyReaders.TryAdd((typeof(TShape), typeof(TKey)),
                entity => entity.TryGetComponent<TComponent>(out var component) ? field.GetValue(component) : null);
        }
    }

    /// <summary>The component holding the TKey of TShape, when TShape is indexed by it.</summary>
    public static bool TryGetKeyComponent<TShape, TKey>(out Type component)
    {
        lock (_lock)
        {
            return _keyComponents.TryGetValue((typeof(TShape), typeof(TKey)), out component!);
        }
    }

    /// <summary>The entity of shape TShape whose key is <paramref name="key"/>; null when none is, or TShape is not indexed by TKey.</summary>
    public static Entity? Find<TShape, TKey>(Store world, TKey key) where TShape : struct, IArchetypeQueryable
    {
        Func<Entity, object?>? read;
        lock (_lock)
        {
            _keyReaders.TryGetValue((typeof(TShape), typeof(TKey)), out read);
        }
        if (read is null)
            return null;
        var components = default(TShape).Components;
        foreach (var entity in world.Query().Entities)
        {
            if (components.IsMatchedBy(entity) && Equals(read(entity), key))
                return entity;
        }
        return null;
    }
}
