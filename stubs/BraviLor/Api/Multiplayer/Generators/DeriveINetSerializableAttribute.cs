// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using BraviLor.Api.Serialization;

namespace BraviLor.Api.Multiplayer.Generators;

/// <summary>Marks a struct that is sent over the network, and says how its serialization is provided.</summary>
[AttributeUsage(AttributeTargets.Struct)]
public sealed class DeriveINetSerializableAttribute(SerializableMode mode) : Attribute
{
    public SerializableMode Mode { get; } = mode;
}
