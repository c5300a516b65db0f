/*
 * Wraps the SaveReason of a save request in an interop struct marked IAlwaysPropagates, copying
 * the reason from the primary constructor.
 */
using System.ComponentModel;
using OblivionMpCSharpMod.GameEvents.Values;
using BraviLor.Api.Interop.Registry;
using BraviLor.Api.Mapping.Tags;

namespace OblivionMpCSharpMod.GameEvents;

/// <summary>
/// Save has been requested.
/// </summary>
#pragma warning disable CS1591 // Missing XML comment
[EditorBrowsable(EditorBrowsableState.Never)]
[InteropType]
public partial struct GameSaveRequestedEvent(SaveReason reason) : IAlwaysPropagates, IInteropType
{
    public SaveReason Reason = reason;

    /// <summary>
    /// GetClassId returns this static value for every instance; it is 0 until assigned.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static int Id;
    int IInteropType.GetClassId() => Id;
}
#pragma warning restore CS1591 // Missing XML comment
