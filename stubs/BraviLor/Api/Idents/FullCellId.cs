// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using System.Runtime.InteropServices;
using LiteNetLib.Utils;

namespace BraviLor.Api.Idents;

/// <summary>A cell together with the area it lies in, which makes it unique across the game.</summary>
[StructLayout(LayoutKind.Sequential)]
public record struct FullCellId(AreaId Area, CellId Cell) : INetSerializable
{
    public void Serialize(NetDataWriter writer)
    {
        Area.Serialize(writer);
        writer.Put(Cell.RawValue);
    }

    public void Deserialize(NetDataReader reader)
    {
        var area = default(AreaId);
        area.Deserialize(reader);
        Area = area;
        Cell = new CellId(reader.GetULong());
    }
}
