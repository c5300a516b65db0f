/*
 * Carries the actor of a character death as one pointer-sized value, tagged as an ownership-based
 * interop type whose class id comes from the static Id field.
 */
using System.ComponentModel;
using BraviLor.Api.Interop.Registry;
using BraviLor.Api.Mapping.Tags;

namespace OblivionMpCSharpMod.GameEvents;

/// <summary>
/// Character died.
/// </summary>
#pragma warning disable CS1591 // Missing XML comment
[EditorBrowsable(EditorBrowsableState.Never)]
[InteropType]
public partial struct CharacterDiedEvent(IntPtr actor) : IOwnershipBased, IInteropType
{
    /// <summary>
    /// ActorValues pointer and/or Character ref id
    /// </summary>
    public IntPtr Actor = actor;

    /// <summary>
    /// Static, so one Id serves every instance; it reads 0 until something assigns it.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static int Id;
    int IInteropType.GetClassId() => Id;
}
#pragma warning restore CS1591 // Missing XML comment
