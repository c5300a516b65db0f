// Part of a stand-in for the BraviLor multiplayer framework, written from the project's callers.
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

    public static void Register<TShape, TKey, TComponent>()
        where TShape : struct, IIndexed<TKey>
        where TComponent : struct, IComponent
    {
        lock (_lock)
        {
            _keyComponents.TryAdd((typeof(TShape), typeof(TKey)), typeof(TComponent));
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
}
