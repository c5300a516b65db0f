// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using System.Runtime.InteropServices;

namespace BraviLor.Api.Mapping.Tags;

/// <summary>The context of an event that concerns no entity.</summary>
[StructLayout(LayoutKind.Sequential)]
public readonly struct EmptyContext;
