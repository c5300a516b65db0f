// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
namespace BraviLor.SDK.Attributes;

/// <summary>Marks the class the mod loader creates and starts for a mod.</summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class ModEntryAttribute : Attribute
{
}
