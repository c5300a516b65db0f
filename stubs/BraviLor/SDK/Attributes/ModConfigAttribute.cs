// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
namespace BraviLor.SDK.Attributes;

/// <summary>Marks a mod's settings class, read from <see cref="FileName"/> in the mod's folder.</summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class ModConfigAttribute(string fileName) : Attribute
{
    public string FileName { get; } = fileName;
}
