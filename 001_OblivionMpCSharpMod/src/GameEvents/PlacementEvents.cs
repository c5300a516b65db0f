using System.Numerics;
using Friflo.Engine.ECS;
using BraviLor.Api.Interop.Registry;
using BraviLor.Api.Mapping.Tags;
using BraviLor.Relay.Common.Oblivion.ECS.Values;

namespace OblivionMpCSharpMod.GameEvents;

/// <summary>A placement done by a script or command, the game never announces it.</summary>
[InteropType]
public partial struct PlacementChangeRequestedEvent : IAlwaysPropagatesToEcsOnly
{
    public uint RefId;
    public Vector3 Position;
    /// <summary>
    /// Single rotation value, not a full orientation.
    /// </summary>
    public float Rotation;
    /// <summary>
    /// IsExterior selects whether CellX and CellY are meaningful; an interior cell is named by
    /// something else.
    /// </summary>
    public int IsExterior;
    public int CellX;
    public int CellY;
}

/// <summary>A changed <see cref="PresenceFlag"/>.</summary>
[InteropType]
public partial struct PresenceChangeRequestedEvent : IAlwaysPropagatesToEcsOnly
{
    public uint RefId;
    public PresenceFlag Flag;
    /// <summary>
    /// Byte rather than bool, matching the fixed interop layout; the new state of Flag.
    /// </summary>
    public byte Value;
}
