using System.Numerics;
using System.Runtime.InteropServices;
using LiteNetLib.Utils;

namespace BraviLor.Relay.Common.Oblivion.Rpc.Values;

/// <summary>
/// The leveled spawn points a client found in a cell the server did not know yet, so the server
/// can pick what spawns there once for everyone.
/// </summary>
public sealed class DiscoveredCellSpawnersData
{
    public List<DiscoveredCellSpawner> Spawners { get; init; } = [];

    /// <summary>The count, then each spawner; the order must match <see cref="Deserialize"/>.</summary>
    public void Serialize(NetDataWriter writer)
    {
        writer.Put(Spawners.Count);
        foreach (var spawner in Spawners)
        {
            writer.Put(spawner.RefId);
            writer.Put(spawner.LeveledListId);
            writer.Put(spawner.Position);
            writer.Put(spawner.Rotation);
        }
    }

    public static DiscoveredCellSpawnersData Deserialize(NetDataReader reader)
    {
        var count = reader.GetInt();
        var data = new DiscoveredCellSpawnersData { Spawners = new List<DiscoveredCellSpawner>(count) };
        for (var i = 0; i < count; i++)
        {
            data.Spawners.Add(new DiscoveredCellSpawner
            {
                RefId = reader.GetUInt(),
                LeveledListId = reader.GetUInt(),
                Position = reader.GetVector3(),
                Rotation = reader.GetFloat(),
            });
        }
        return data;
    }
}

/// <summary>One leveled spawn point: its reference, and the leveled list it spawns from.</summary>
[StructLayout(LayoutKind.Sequential)]
public struct DiscoveredCellSpawner
{
    public uint RefId;
    public uint LeveledListId;
    public Vector3 Position;
    public float Rotation;
}
