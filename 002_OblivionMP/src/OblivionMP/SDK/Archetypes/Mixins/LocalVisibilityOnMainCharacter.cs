using System.ComponentModel;
using OblivionMP.SDK.Common.Archetypes;

namespace OblivionMP.SDK.Archetypes.Mixins;

/// <summary>
/// Synthetic <see cref="LocalVisibility"/> accessors on the
/// <see cref="OblivionMP.SDK.Common.Archetypes.MainCharacter"/> shape — the extension's components as native
/// <c>get_</c>/<c>set_</c> members combining to the same IL as writing
/// through <see cref="LocalVisibilityAccessors"/> against the shape's handle.
/// Generated — regenerate rather than editing.
/// </summary>
[EditorBrowsable(EditorBrowsableState.Never)]
public static class LocalVisibilityOnMainCharacter
{
    /// <summary>The <see cref="LocalVisibility"/> <c>hidden</c> property on the shape, read and written through its handle.</summary>
    extension(in OblivionMP.SDK.Common.Archetypes.MainCharacter shape)
    {
        public float Hidden
        {
            get
            {
                // Goes through the handle, not a chunk. This read expects the MainCharacter to already
                // have the component, since only LocalVisibilityExtends.Register attaches it.
                var handle = global::BraviLor.SDK.Entities.EntityHandle.Of(in shape);
                return LocalVisibilityAccessors.GetHidden(in handle);
            }
            set
            {
                // Same store as SetHidden below; the two differ only in call syntax.
                var handle = global::BraviLor.SDK.Entities.EntityHandle.Of(in shape);
                LocalVisibilityAccessors.SetHidden(in handle, value);
            }
        }

        /// <summary>Self-receiver setter — sugar for the same store as the assignment accessor.</summary>
        public void SetHidden(float value)
        {
            // Extension form of set_Hidden; the write goes through the entity handle.
            var handle = global::BraviLor.SDK.Entities.EntityHandle.Of(in shape);
            LocalVisibilityAccessors.SetHidden(in handle, value);
        }
    }
}
