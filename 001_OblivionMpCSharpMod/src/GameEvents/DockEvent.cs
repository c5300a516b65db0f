/*
 * Packs one docking action into an interop struct: the docking actor, the dock target, two marker
 * values, the sit/sleep state and a horse entry point, each copied from the primary constructor in
 * declaration order.
 */
using System.ComponentModel;
using BraviLor.Api.Interop.Registry;
using BraviLor.Api.Mapping.Tags;
using BraviLor.Relay.Common.Oblivion.ECS.Values;

namespace OblivionMpCSharpMod.GameEvents;

/// <summary>
/// Actor has docked onto a target, such as furniture, a bed or a horse.
/// </summary>
#pragma warning disable CS1591 // Missing XML comment
[EditorBrowsable(EditorBrowsableState.Never)]
[InteropType]
public partial struct DockEvent(
    IntPtr dockingActor,
    IntPtr dockTarget,
    uint markerNumber,
    uint markerIndex,
    SitSleepState sitSleepState,
    uint horseEntryPoint
) : IOwnershipBased, IInteropType
{
    public IntPtr DockingActor = dockingActor;

    public IntPtr DockTarget = dockTarget;

    /// <summary>
    /// Both marker values are plain uints kept side by side; nothing here relates one to the other
    /// or checks their range.
    /// </summary>
    public uint MarkerNumber = markerNumber;
    public uint MarkerIndex = markerIndex;

    public SitSleepState SitSleepState = sitSleepState;

    public uint HorseEntryPoint = horseEntryPoint;

    /// <summary>
    /// Static and shared by all DockEvent values; GetClassId returns it, and it reads 0 until
    /// assigned.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static int Id;
    int IInteropType.GetClassId() => Id;
}
#pragma warning restore CS1591 // Missing XML comment
