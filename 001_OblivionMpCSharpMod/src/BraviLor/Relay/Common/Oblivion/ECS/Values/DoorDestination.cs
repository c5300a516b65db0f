using System.Runtime.InteropServices;

namespace BraviLor.Relay.Common.Oblivion.ECS.Values;

/// <summary>
/// Where a load door leads, as the game reports it: the area, and the cell within it.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public unsafe struct DoorDestination
{
    /// <summary>The area's id, a NUL-terminated 8-bit string.</summary>
    public fixed byte AreaId[256];

    /// <summary>Nonzero for an exterior cell, whose grid coordinates follow.</summary>
    public int IsExterior;
    public int CellX;
    public int CellY;
}
