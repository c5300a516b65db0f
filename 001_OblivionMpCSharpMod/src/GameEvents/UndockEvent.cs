/*
 * An ownership-based interop event that carries only the raw native pointer of the actor
 * undocking.
 */
using System.ComponentModel;
using Friflo.Engine.ECS;
using BraviLor.Api.Interop.Registry;
using BraviLor.Api.Mapping.Tags;

namespace OblivionMpCSharpMod.GameEvents;

[InteropType]
[EditorBrowsable(EditorBrowsableState.Never)]
public partial struct UndockEvent : IOwnershipBased
{
    public IntPtr DockingActor;

    public UndockEvent(IntPtr dockingActor) => DockingActor = dockingActor;
}
