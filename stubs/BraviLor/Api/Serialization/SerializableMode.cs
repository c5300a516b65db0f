// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
namespace BraviLor.Api.Serialization;

/// <summary>How a type's network serialization comes about.</summary>
public enum SerializableMode
{
    /// <summary>The type writes its own Serialize and Deserialize.</summary>
    HandwrittenImplementation,
}
