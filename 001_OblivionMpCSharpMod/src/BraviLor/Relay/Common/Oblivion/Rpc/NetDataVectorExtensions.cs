using System.Numerics;
using LiteNetLib.Utils;

namespace BraviLor.Relay.Common.Oblivion.Rpc;

/// <summary>
/// Vectors on the wire as their three floats, X, Y, Z.
/// </summary>
internal static class NetDataVectorExtensions
{
    public static void Put(this NetDataWriter writer, Vector3 value)
    {
        writer.Put(value.X);
        writer.Put(value.Y);
        writer.Put(value.Z);
    }

    public static Vector3 GetVector3(this NetDataReader reader) =>
        new(reader.GetFloat(), reader.GetFloat(), reader.GetFloat());
}
