// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
namespace BraviLor.Api.Multiplayer.Serialization;

/// <summary>Writes and reads the values RPC payloads carry.</summary>
public interface IRelaySerializer
{
}

/// <summary>Adds value types the <see cref="IRelaySerializer"/> can write.</summary>
public interface IRelaySerializerRegistration
{
}

public class RelaySerializer : IRelaySerializer
{
}

/// <summary>The framework's own serializable values.</summary>
public class DefaultRelaySerializerRegistration : IRelaySerializerRegistration
{
}
