// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using System.Runtime.InteropServices;

namespace BraviLor.Api.Multiplayer.ECS.Registry;

/// <summary>Names a networked component type the same way on every client and the server.</summary>
[StructLayout(LayoutKind.Sequential)]
public readonly record struct NetworkedComponentId(ushort RawValue);
