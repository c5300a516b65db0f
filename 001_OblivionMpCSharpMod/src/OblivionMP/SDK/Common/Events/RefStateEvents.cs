using System.Numerics;
using BraviLor.Api.Idents;
using BraviLor.Relay.Common.Oblivion;
using BraviLor.Relay.Common.Oblivion.ECS.Values;

namespace OblivionMP.SDK.Common.Events;

/// <summary>A script set or cleared a presence flag (disabled, deleted...) on a reference.</summary>
public struct PresenceChangeEvent
{
    public uint RefId;
    public PresenceFlag Flag;
    public bool Value;
}

/// <summary>Why a presence change was refused; the reasons are named by the mod that refuses it.</summary>
public enum PresenceChangeReject
{
}

/// <summary>A reference finished playing an animation sequence, recorded by name.</summary>
public struct SequenceChangeEvent
{
    public uint RefId;
    public string Sequence;
}

/// <summary>Why a sequence change was refused; the reasons are named by the mod that refuses it.</summary>
public enum SequenceChangeReject
{
}

/// <summary>A reference's script changed its variables; the whole set is sent each time.</summary>
public struct ScriptVariablesChangeEvent
{
    public uint RefId;
    public FormId Script;
    public ScriptVariablesData Variables;
}

/// <summary>
/// The variables of one script at one moment. RollIndex orders successive snapshots of the same
/// reference, so an older one arriving late is recognised.
/// </summary>
public struct ScriptVariablesData
{
    public List<ScriptVariable> Variables;
    public uint RollIndex;
}

/// <summary>Why a script variables change was refused; the reasons are named by the mod that refuses it.</summary>
public enum ScriptVariablesChangeReject
{
}

/// <summary>A script changed the path points a reference is linked to.</summary>
public struct LinkedPathPointsChangeEvent
{
    public uint RefId;
    public LinkedPathPoints State;
}

/// <summary>Why a linked path points change was refused; the reasons are named by the mod that refuses it.</summary>
public enum LinkedPathPointsChangeReject
{
}

/// <summary>A script moved a reference to a position and heading in a cell.</summary>
public struct PlacementChangeEvent
{
    public uint RefId;
    public FullCellId Cell;
    public Vector3 Position;
    public float Rotation;
}

/// <summary>Why a placement change was refused; the reasons are named by the mod that refuses it.</summary>
public enum PlacementChangeReject
{
}
