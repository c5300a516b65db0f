using System.ComponentModel;
using BraviLor.Api.Interop.Registry;
using BraviLor.Api.Mapping.Tags;

namespace OblivionMpCSharpMod.GameEvents;

/// <summary>
/// A horse mount request was refused.
/// </summary>
#pragma warning disable CS1591 // Missing XML comment
[EditorBrowsable(EditorBrowsableState.Never)]
[InteropType]
public partial struct HorseMountRefusedEvent(nint rider) : IAlwaysPropagatesToGameOnly, IInteropType
{
    /// <summary>
    /// Local Character ref id / form id.
    /// </summary>
    public nint Rider = rider;

    /// <summary>
    /// Sent to the game only, as a refusal of a local mount request.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static int Id;
    int IInteropType.GetClassId() => Id;
}
#pragma warning restore CS1591 // Missing XML comment
