// Part of a stand-in for the Friflo.Engine.ECS library, written from the project's callers.
namespace Friflo.Engine.ECS;

/// <summary>A set of component types, used to exclude entities from a query.</summary>
public readonly struct ComponentTypes
{
    private readonly int[]? _indexes;

    private ComponentTypes(int[] indexes) => _indexes = indexes;

    public static ComponentTypes Get<T1>() where T1 : struct, IComponent
        => new([ComponentType<T1>.Index]);

    internal ReadOnlySpan<int> Indexes => _indexes;
}
