using System.Numerics;
using System.Runtime.InteropServices;
using LiteNetLib.Utils;

namespace BraviLor.Relay.Common.Oblivion.Rpc.Values;

/// <summary>
/// The actors a client found in a cell the server did not know yet, so the server can hold an
/// entity for each.
/// </summary>
public sealed class DiscoveredCellActorsData
{
    public List<DiscoveredCellActor> Actors { get; init; } = [];

    /// <summary>The count, then each actor; the order must match <see cref="Deserialize"/>.</summary>
    public void Serialize(NetDataWriter writer)
    {
        writer.Put(Actors.Count);
        foreach (var actor in Actors)
        {
            writer.Put(actor.RefId);
            writer.Put(actor.BaseId);
            writer.Put(actor.Position);
            writer.Put(actor.Rotation);
        }
    }

    public static DiscoveredCellActorsData Deserialize(NetDataReader reader)
    {
        var count = reader.GetInt();
        var data = new DiscoveredCellActorsData { Actors = new List<DiscoveredCellActor>(count) };
        for (var i = 0; i < count; i++)
        {
            data.Actors.Add(new DiscoveredCellActor
            {
                RefId = reader.GetUInt(),
                BaseId = reader.GetUInt(),
                Position = reader.GetVector3(),
                Rotation = reader.GetFloat(),
            });
        }
        return data;
    }
}

/// <summary>One actor of a cell, as the game lists it.</summary>
[StructLayout(LayoutKind.Sequential)]
public struct DiscoveredCellActor
{
    public uint RefId;
    public uint BaseId;
    public Vector3 Position;
    public float Rotation;
}
