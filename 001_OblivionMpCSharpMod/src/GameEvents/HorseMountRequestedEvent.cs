using System.ComponentModel;
using BraviLor.Api.Interop.Registry;
using BraviLor.Api.Mapping.Tags;

namespace OblivionMpCSharpMod.GameEvents;

/// <summary>
/// Rider requested mount.
/// </summary>
#pragma warning disable CS1591 // Missing XML comment
[EditorBrowsable(EditorBrowsableState.Never)]
[InteropType]
public partial struct HorseMountRequestedEvent(nint rider, nint horse) : IOwnershipBased, IInteropType
{
    /// <summary>
    /// Local Character ref id / form id.
    /// </summary>
    public nint Rider = rider;
    /// <summary>
    /// Character base id.
    /// </summary>
    public nint Horse = horse;

    /// <summary>
    /// Here Horse is a base id, unlike in the dismount event where it is a handle to the horse
    /// actor.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static int Id;
    int IInteropType.GetClassId() => Id;
}
#pragma warning restore CS1591 // Missing XML comment
