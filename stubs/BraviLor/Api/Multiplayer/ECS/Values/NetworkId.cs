// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using System.Runtime.InteropServices;
using LiteNetLib.Utils;

namespace BraviLor.Api.Multiplayer.ECS.Values;

/// <summary>Names a networked entity the same way on every client; default is no entity.</summary>
[StructLayout(LayoutKind.Sequential)]
public record struct NetworkId(ulong RawValue) : INetSerializable
{
    public void Serialize(NetDataWriter writer) => writer.Put(RawValue);

    public void Deserialize(NetDataReader reader) => RawValue = reader.GetULong();
}
