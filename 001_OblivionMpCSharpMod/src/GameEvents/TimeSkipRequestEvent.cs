using System.ComponentModel;
using BraviLor.Api.Interop.Registry;
using BraviLor.Api.Mapping.Tags;

namespace OblivionMpCSharpMod.GameEvents;

/// <summary>
/// The local player waited or slept in the game's wait menu. The game reports it and the mod asks
/// the server for the group's time to skip, so it goes to the ECS only.
/// </summary>
#pragma warning disable CS1591 // Missing XML comment
[EditorBrowsable(EditorBrowsableState.Never)]
[InteropType]
public partial struct TimeSkipRequestEvent(
    float hours,
    byte sleeping) : IAlwaysPropagatesToEcsOnly, IInteropType
{
    /// <summary>
    /// Game hours chosen in the menu.
    /// </summary>
    public float Hours = hours;
    /// <summary>
    /// Nonzero for sleep, 0 for wait; a byte so the layout the game writes is one plain byte.
    /// </summary>
    public byte Sleeping = sleeping;

    /// <summary>
    /// Class id is assigned by the interop registry.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static int Id;
    int IInteropType.GetClassId() => Id;
}
#pragma warning restore CS1591 // Missing XML comment
