// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
namespace BraviLor.SDK.Attributes;

/// <summary>Names the component field the marked accessor reads and writes.</summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Method | AttributeTargets.Field)]
public sealed class ExplicitMemberAttribute(string member) : Attribute
{
    public string Member { get; } = member;
}
