// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
namespace BraviLor.SDK.Attributes;

/// <summary>Whether the components a mixin adds are replicated to the other clients.</summary>
public enum Replication
{
    /// <summary>Not replicated: the components stay on this client.</summary>
    None,

    /// <summary>The same as <see cref="None"/>, under the name the generated mixins use.</summary>
    Local = None,
}

/// <summary>Marks a struct that adds components to the archetypes it <see cref="ExtendsAttribute">extends</see>.</summary>
[AttributeUsage(AttributeTargets.Struct)]
public sealed class ArchetypeMixinAttribute(Replication replication) : Attribute
{
    public Replication Replication { get; } = replication;
}
