// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using System.Runtime.InteropServices;

namespace BraviLor.Api.Idents;

/// <summary>A cell within an area; what the raw value encodes is up to the game.</summary>
[StructLayout(LayoutKind.Sequential)]
public readonly record struct CellId(ulong RawValue);
