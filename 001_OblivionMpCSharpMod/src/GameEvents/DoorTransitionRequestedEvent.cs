/*
 * Holds a door activation as the door's ref id, the activating ref id and the transition; with no
 * constructor, every field starts at its default until set.
 */
using System.ComponentModel;
using BraviLor.Api.Interop.Registry;
using BraviLor.Api.Mapping.Tags;
using EcsEntity= Friflo.Engine.ECS.Entity;
using BraviLor.Relay.Common.Oblivion.Rpc;

namespace OblivionMpCSharpMod.GameEvents;

/// <summary>
/// A player has activated a door
/// </summary>
#pragma warning disable CS1591 // Missing XML comment
[InteropType]
public partial struct DoorTransitionRequestedEvent : IAlwaysPropagatesToEcsOnly, IInteropType
{
    public uint RefId;
    public uint ActivatorRefId;
    public DoorTransition Transition;

    /// <summary>
    /// Only this member is hidden from the editor here; the struct itself carries no
    /// EditorBrowsable attribute.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static int Id;
    int IInteropType.GetClassId() => Id;
}
#pragma warning restore CS1591 // Missing XML comment
