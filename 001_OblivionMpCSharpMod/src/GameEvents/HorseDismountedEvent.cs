using System.ComponentModel;
using BraviLor.Api.Interop.Registry;
using BraviLor.Api.Mapping.Tags;

namespace OblivionMpCSharpMod.GameEvents;

/// <summary>
/// Horse dismounted.
/// </summary>
#pragma warning disable CS1591 // Missing XML comment
[EditorBrowsable(EditorBrowsableState.Never)]
[InteropType]
public partial struct HorseDismountedEvent(nint rider, nint horse) : IOwnershipBased, IInteropType
{
    /// <summary>
    /// ActorValues pointer and/or Character ref id
    /// </summary>
    public nint Rider = rider;
    /// <summary>
    /// ActorValues pointer and/or Character ref id
    /// </summary>
    public nint Horse = horse;

    /// <summary>
    /// Class id is assigned by the interop registry. The event is ownership-based, like mount
    /// requests.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static int Id;
    int IInteropType.GetClassId() => Id;
}
#pragma warning restore CS1591 // Missing XML comment
