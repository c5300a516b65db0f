// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using System.Runtime.InteropServices;

namespace BraviLor.Api.Idents;

/// <summary>Names an archetype registered with the world; the game receives it by value.</summary>
[StructLayout(LayoutKind.Sequential)]
public readonly record struct ArchetypeId(int RawValue);
