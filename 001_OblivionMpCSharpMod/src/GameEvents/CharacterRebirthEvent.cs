/*
 * Carries the actor that respawned as one pointer-sized value; unlike the death event it is marked
 * IAlwaysPropagates rather than IOwnershipBased.
 */
using System.ComponentModel;
using BraviLor.Api.Interop.Registry;
using BraviLor.Api.Mapping.Tags;

namespace OblivionMpCSharpMod.GameEvents;

/// <summary>
/// Character respawned.
/// </summary>
#pragma warning disable CS1591 // Missing XML comment
[EditorBrowsable(EditorBrowsableState.Never)]
[InteropType]
public partial struct CharacterRebirthEvent(IntPtr actor) : IAlwaysPropagates, IInteropType
{

    /// <summary>
    /// Set once from the primary constructor parameter.
    /// </summary>
    public IntPtr Actor = actor;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public static int Id;
    int IInteropType.GetClassId() => Id;
}
#pragma warning restore CS1591 // Missing XML comment
