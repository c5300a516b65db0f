// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
namespace BraviLor.SDK.Attributes;

/// <summary>Names a component type the marked mixin adds, when it is not to be inferred from its members.</summary>
[AttributeUsage(AttributeTargets.Struct | AttributeTargets.Class, AllowMultiple = true)]
public sealed class ExplicitComponentAttribute(Type component) : Attribute
{
    public Type Component { get; } = component;
}
