using System.ComponentModel;
using OblivionMP.SDK.Common.Archetypes;
using BraviLor.SDK.Entities.Variants;

namespace OblivionMP.SDK.Archetypes.Mixins;

/// <summary>
/// Synthetic <see cref="LocalRefId"/> accessors on the
/// <see cref="OblivionMP.SDK.Common.Archetypes.Container"/> shape, combining to the same IL as writing through
/// <see cref="LocalRefIdAccessors"/> against the shape's handle. Generated —
/// regenerate rather than editing.
/// </summary>
[EditorBrowsable(EditorBrowsableState.Never)]
public static class LocalRefIdOnContainer
{
    /// <summary>Reads the <see cref="LocalRefId"/> field.</summary>
    public static uint get_LocalRefId(in OblivionMP.SDK.Common.Archetypes.Container shape)
    {
        // Resolves the handle for this container shape; the getter and both setters share one
        // accessor, so reads always see the last write from either setter.
        var a = global::BraviLor.SDK.Entities.EntityHandle.Of(in shape);
        return LocalRefIdAccessors.GetRefId(in a);
    }
    /// <summary>Writes the <see cref="LocalRefId"/> field.</summary>
    public static void set_LocalRefId(in OblivionMP.SDK.Common.Archetypes.Container shape, uint value)
    {
        // Same store as SetLocalRefId below; the two differ only in call syntax, so a change to
        // one must be made to the other.
        var a = global::BraviLor.SDK.Entities.EntityHandle.Of(in shape);
        LocalRefIdAccessors.SetRefId(in a, value);
    }
    /// <summary>Self-receiver setter — sugar for the same store as the assignment accessor.</summary>
    public static void SetLocalRefId(this in OblivionMP.SDK.Common.Archetypes.Container shape, uint value)
    {
        // Extension form of set_LocalRefId; the shape is passed by in-reference and the write goes
        // through the entity handle.
        var a = global::BraviLor.SDK.Entities.EntityHandle.Of(in shape);
        LocalRefIdAccessors.SetRefId(in a, value);
    }
}
