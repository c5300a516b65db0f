// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
namespace BraviLor.SDK.Attributes;

/// <summary>
/// Names an archetype that the marked mixin adds its components to. <see cref="Name"/>, when given,
/// is the name the extension is known by on that archetype.
/// </summary>
[AttributeUsage(AttributeTargets.Struct | AttributeTargets.Class, AllowMultiple = true)]
public sealed class ExtendsAttribute(Type archetype, string? name = null) : Attribute
{
    public Type Archetype { get; } = archetype;
    public string? Name { get; } = name;
}
