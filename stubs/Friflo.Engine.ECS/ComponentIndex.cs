// Part of a stand-in for the Friflo.Engine.ECS library, written from the project's callers.
using System.Reflection;

namespace Friflo.Engine.ECS;

/// <summary>
/// An index of entities by the TValue of their TComponent: the value is the component's one field
/// of type TValue (<c>MappingComponent.GameObject</c>, <c>LocalDynamicFormComponent.FormId</c>).
/// A lookup reads the current components, so it always agrees with the store.
/// </summary>
public sealed class ComponentIndex<TComponent, TValue> where TComponent : struct, IComponent
{
    private static readonly FieldInfo ValueField = typeof(TComponent)
        .GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
        .Single(field => field.FieldType == typeof(TValue));

    private readonly EntityStore _store;

    internal ComponentIndex(EntityStore store) => _store = store;

    /// <summary>The entities whose component holds <paramref name="value"/>, in id order.</summary>
    public IReadOnlyList<Entity> this[TValue value]
    {
        get
        {
            var pool = _store.Pool<TComponent>();
            var ids = new List<int>();
            pool.CopyIds(ids);
            ids.Sort();
            var entities = new List<Entity>();
            foreach (var id in ids)
            {
                if (EqualityComparer<TValue>.Default.Equals((TValue)ValueField.GetValue(pool.GetRef(id))!, value))
                    entities.Add(new Entity(_store, id));
            }
            return entities;
        }
    }
}
