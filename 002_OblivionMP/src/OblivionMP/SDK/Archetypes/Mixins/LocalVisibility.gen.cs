/*
 * Gives MainCharacter entities a local-only float Hidden value, stored in LocalVisibilityComponent
 * and exposed through a struct that wraps one entity handle. Reads and writes go through
 * LocalVisibilityAccessors. Keep returns the same wrapper, and the observer methods register
 * handlers under the mixin's component set.
 */
using BraviLor.SDK.Archetypes;
using BraviLor.SDK.Attributes;
using BraviLor.SDK.Entities;
using BraviLor.SDK.Chunks;
using OblivionMpCSharpMod.ECS.Components;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace OblivionMP.SDK.Archetypes.Mixins;

/// <summary>
/// Keeps an entity's model from drawing without losing its pose.
/// </summary>
[ArchetypeMixin(Replication.Local)]
[Extends(typeof(Common.Archetypes.MainCharacter))]
[ExplicitComponent(typeof(LocalVisibilityComponent))]
public readonly struct LocalVisibility : IArchetypeMixin, IArchetypeQueryable, IEntityShape
{
    private readonly EntityHandle _handle;

    public float Hidden
    {
        get => LocalVisibilityAccessors.GetHidden(in _handle);
        // No range check happens here; whatever float is set is stored as given.
        set => LocalVisibilityAccessors.SetHidden(in _handle, value);
    }
    [EditorBrowsable(EditorBrowsableState.Never)]
    public LocalVisibility(EntityHandle handle)
    {
        _handle = handle;
    }

    /// <summary>
    /// The init accessor lets query code set the handle in an object initializer instead of calling
    /// the constructor.
    /// </summary>
    EntityHandle IArchetypeQueryable.Handle
    {
        get => _handle;
        init => _handle = value;
    }

    EntityHandle IEntityShape.Handle => _handle;

    ComponentSet IArchetypeQueryable.Components => LocalVisibilityAccessors.Components;

    public LocalVisibility Keep()
    {
        return this;
    }

    /// <summary>
    /// Registers the handler in the shared create registry under this mixin's component set;
    /// ObserveDeleted does the same in the delete registry.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static void ObserveCreated(EntityHandler handler)
    {
        CreateHandlerRegistry.Observe(LocalVisibilityAccessors.Components, handler);
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public static void ObserveDeleted(EntityHandler handler)
    {
        DeleteHandlerRegistry.Observe(LocalVisibilityAccessors.Components, handler);
    }
}
