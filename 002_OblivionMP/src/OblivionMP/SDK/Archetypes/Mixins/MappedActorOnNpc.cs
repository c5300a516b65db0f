using System.ComponentModel;
using OblivionMP.SDK.Common.Archetypes;

namespace OblivionMP.SDK.Archetypes.Mixins;

/// <summary>
/// Synthetic <see cref="MappedActor"/> accessors on the
/// <see cref="OblivionMP.SDK.Common.Archetypes.Npc"/> shape — the extension's components as native
/// <c>get_</c>/<c>set_</c> members combining to the same IL as writing
/// through <see cref="MappedActorAccessors"/> against the shape's handle.
/// Generated — regenerate rather than editing.
/// </summary>
[EditorBrowsable(EditorBrowsableState.Never)]
public static class MappedActorOnNpc
{
    /// <summary>The <see cref="MappedActor"/> <c>pawn</c> property on the shape, read in place.</summary>
    extension(in OblivionMP.SDK.Common.Archetypes.Npc shape)
    {
        public nint Pawn
        {
            get
            {
                // Read-only accessor; there is no setter for pawn on this or any other shape.
                var handle = global::BraviLor.SDK.Entities.EntityHandle.Of(in shape);
                return MappedActorAccessors.GetPawn(in handle);
            }
        }
    }
}
