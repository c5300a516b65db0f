// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using LiteNetLib.Utils;

namespace BraviLor.Api.Multiplayer.Serialization;

/// <summary>Writes and reads the values RPC payloads carry.</summary>
public interface IRelaySerializer
{
    void SerializeObject<T>(NetDataWriter writer, T value) where T : unmanaged;

    T DeserializeObject<T>(NetDataReader reader) where T : unmanaged;
}

/// <summary>Adds value types the <see cref="IRelaySerializer"/> can write.</summary>
public interface IRelaySerializerRegistration
{
}

/// <summary>A value goes as its bytes as they lie in memory, as components do on the wire.</summary>
public class RelaySerializer : IRelaySerializer
{
    public void SerializeObject<T>(NetDataWriter writer, T value) where T : unmanaged
        => writer.Put(MemoryMarshal.AsBytes(new ReadOnlySpan<T>(in value)));

    public T DeserializeObject<T>(NetDataReader reader) where T : unmanaged
    {
        var bytes = new byte[Unsafe.SizeOf<T>()];
        reader.GetBytes(bytes, bytes.Length);
        return MemoryMarshal.Read<T>(bytes);
    }
}

/// <summary>The framework's own serializable values.</summary>
public class DefaultRelaySerializerRegistration : IRelaySerializerRegistration
{
}
