// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
namespace BraviLor.Api.Attributes;

/// <summary>
/// Marks a struct of native pointers that the game fills; its validity checks are written beside
/// it (the generator that would derive them is not part of this stand-in).
/// </summary>
[AttributeUsage(AttributeTargets.Struct)]
public sealed class DeriveNativeBindingAttribute : Attribute
{
}
