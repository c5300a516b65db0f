using System.ComponentModel;
using OblivionMP.SDK.Common.Archetypes;

namespace OblivionMP.SDK.Archetypes.Mixins;

/// <summary>
/// Synthetic <see cref="LocalRefId"/> accessors on the
/// <see cref="OblivionMP.SDK.Common.Archetypes.Flora"/> shape, combining to the same IL as writing through
/// <see cref="LocalRefIdAccessors"/> against the shape's handle. Generated —
/// regenerate rather than editing.
/// </summary>
[EditorBrowsable(EditorBrowsableState.Never)]
public static class LocalRefIdOnFlora
{
    /// <summary>The <see cref="LocalRefId"/> field on the shape, read and written through its handle.</summary>
    extension(in OblivionMP.SDK.Common.Archetypes.Flora shape)
    {
        public uint LocalRefId
        {
            get
            {
                // Resolves the handle for this flora shape; the getter and both setters share one
                // accessor, so reads always see the last write from either setter.
                var handle = global::BraviLor.SDK.Entities.EntityHandle.Of(in shape);
                return LocalRefIdAccessors.GetRefId(in handle);
            }
            set
            {
                // Same store as SetLocalRefId below; the two differ only in call syntax, so a change to
                // one must be made to the other.
                var handle = global::BraviLor.SDK.Entities.EntityHandle.Of(in shape);
                LocalRefIdAccessors.SetRefId(in handle, value);
            }
        }

        /// <summary>Self-receiver setter — sugar for the same store as the assignment accessor.</summary>
        public void SetLocalRefId(uint value)
        {
            // Extension form of the LocalRefId setter; the shape is passed by in-reference and the write goes
            // through the entity handle.
            var handle = global::BraviLor.SDK.Entities.EntityHandle.Of(in shape);
            LocalRefIdAccessors.SetRefId(in handle, value);
        }
    }
}
