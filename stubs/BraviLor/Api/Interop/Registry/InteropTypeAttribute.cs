// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
namespace BraviLor.Api.Interop.Registry;

/// <summary>Marks a struct that crosses to the game and gets a class id from the interop registry.</summary>
[AttributeUsage(AttributeTargets.Struct)]
public sealed class InteropTypeAttribute : Attribute
{
}
