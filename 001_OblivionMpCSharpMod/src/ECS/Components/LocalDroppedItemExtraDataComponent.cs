using System.Runtime.InteropServices;
using Friflo.Engine.ECS;

namespace OblivionMpCSharpMod.ECS.Components;

/// <summary>
/// A dropped item's extra data as this client's game knows it: the networked poison translated to
/// the local form id, 0 for none or while the form is not here yet.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct LocalDroppedItemExtraDataComponent : IComponent
{
    public uint Poison;
}
