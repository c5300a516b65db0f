// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
namespace BraviLor.SDK.Attributes;

/// <summary>Marks a class of a mod that is registered in the container and created with it.</summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class ServiceAttribute : Attribute
{
}
