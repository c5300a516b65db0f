// Part of a stand-in for the Friflo.Engine.ECS library, written from the project's callers.
namespace Friflo.Engine.ECS;

/// <summary>
/// An index of entities by the TValue of their TComponent. The callers only obtain it from
/// <see cref="EntityStore.ComponentIndex{TComponent,TValue}"/> and keep it; none of them looks a
/// value up yet, so it offers no lookup.
/// </summary>
public sealed class ComponentIndex<TComponent, TValue> where TComponent : struct, IComponent
{
    internal ComponentIndex()
    {
    }
}
