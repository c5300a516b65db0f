using System.ComponentModel;
using System.Runtime.CompilerServices;
using BraviLor.SDK.Archetypes;
using BraviLor.SDK.Attributes;
using BraviLor.SDK.Entities;
using BraviLor.SDK.Chunks;
using OblivionMpCSharpMod.ECS.Components;

namespace OblivionMP.SDK.Archetypes.Mixins;

/// <summary>
/// This client's own reference name for the entity -- its form editor id number, which
/// names only that name.
///
/// <para>
/// Each client numbers the names it finds, so no two share one and the server's number
/// cannot be reused: the component is this client's.
/// </para>
/// </summary>
[ArchetypeMixin(Replication.Local)]
[Extends(typeof(Common.Archetypes.Character), "Local")]
[Extends(typeof(Common.Archetypes.DroppedItem), "Local")]
[Extends(typeof(Common.Archetypes.Furniture), "Local")]
[Extends(typeof(Common.Archetypes.Container), "Local")]
[Extends(typeof(Common.Archetypes.Flora), "Local")]
[ExplicitComponent(typeof(LocalRefIdComponent))]
public readonly struct LocalRefId : IArchetypeMixin, IArchetypeQueryable, IEntityShape
{
    /// <summary>
    /// The mixin is a view over one entity handle; it holds no copy of the ref id, so reads always
    /// see the component's current value.
    /// </summary>
    private readonly EntityHandle _handle;

    public uint RefId
    {
        get => LocalRefIdAccessors.GetRefId(in _handle);
        set => LocalRefIdAccessors.SetRefId(in _handle, value);
    }
    [EditorBrowsable(EditorBrowsableState.Never)]
    public LocalRefId(EntityHandle handle)
    {
        _handle = handle;
    }

    EntityHandle IArchetypeQueryable.Handle
    {
        get => _handle;
        init => _handle = value;
    }

    EntityHandle IEntityShape.Handle => _handle;

    ComponentSet IArchetypeQueryable.Components => LocalRefIdAccessors.Components;

    /// <summary>
    /// Returns a copy of this view; the struct holds only the handle, so the copy reads the same
    /// entity.
    /// </summary>
    public LocalRefId Keep()
    {
        return this;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public static void ObserveCreated(EntityHandler handler)
    {
        // Observers fire for any entity gaining this component, whatever archetype it extends.
        CreateHandlerRegistry.Observe(LocalRefIdAccessors.Components, handler);
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public static void ObserveDeleted(EntityHandler handler)
    {
        DeleteHandlerRegistry.Observe(LocalRefIdAccessors.Components, handler);
    }
}
