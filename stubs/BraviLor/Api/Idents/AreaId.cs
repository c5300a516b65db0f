// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using System.Runtime.InteropServices;
using BraviLor.Native.Container;
using LiteNetLib.Utils;

namespace BraviLor.Api.Idents;

/// <summary>
/// An area (a level of the game) by its name. The name is held inline so the id can be passed to
/// the game by value.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public record struct AreaId(NativeString256 Name) : INetSerializable
{
    public void Serialize(NetDataWriter writer) => writer.Put(Name.ToManaged());

    public void Deserialize(NetDataReader reader) => Name = reader.GetString();

    public override readonly string ToString() => Name.ToManaged();
}
