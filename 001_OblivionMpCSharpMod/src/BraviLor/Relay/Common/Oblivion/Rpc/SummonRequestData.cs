using System.Numerics;
using System.Runtime.InteropServices;
using LiteNetLib.Utils;

namespace BraviLor.Relay.Common.Oblivion.Rpc;

/// <summary>
/// A summon a player's game started, as the server needs it to hold the summoned creature: which
/// request it is, what was summoned by which effect, for how long, and where.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct SummonRequestData
{
    /// <summary>Names the summon for its whole life, also when it changes cell.</summary>
    public uint RequestId;
    public uint BaseId;
    public uint EffectId;

    /// <summary>Seconds the summon lasts.</summary>
    public float Duration;
    public Vector3 Position;
    public float Rotation;

    /// <summary>
    /// Field order here is the wire format and must match <see cref="Deserialize"/>.
    /// </summary>
    public readonly void Serialize(NetDataWriter writer)
    {
        writer.Put(RequestId);
        writer.Put(BaseId);
        writer.Put(EffectId);
        writer.Put(Duration);
        writer.Put(Position);
        writer.Put(Rotation);
    }

    public static SummonRequestData Deserialize(NetDataReader reader) => new()
    {
        RequestId = reader.GetUInt(),
        BaseId = reader.GetUInt(),
        EffectId = reader.GetUInt(),
        Duration = reader.GetFloat(),
        Position = reader.GetVector3(),
        Rotation = reader.GetFloat(),
    };
}

/// <summary>
/// A summon as the game's outbox hands it over: the request, and which local references it
/// concerns, which the server knows by other ids.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct SummonRequestEvent
{
    /// <summary>The summoning actor's local ref id.</summary>
    public uint MasterRefId;

    /// <summary>The summoned creature's local ref id.</summary>
    public uint SummonRefId;
    public SummonRequestData Request;
}

/// <summary>
/// How the game places a summoned creature's anger and target relative to its player in this
/// area: after the local player, or after another player's character standing here.
/// </summary>
public enum AggressionLocationMode
{
    LocalPlayer = 0,
    Puppet = 1,
}
