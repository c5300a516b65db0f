// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using System.Runtime.InteropServices;
using BraviLor.Api.Idents;
using Friflo.Engine.ECS;

namespace BraviLor.Api.Multiplayer.ECS.Components;

/// <summary>Marks the entity that holds one player's shared state.</summary>
[StructLayout(LayoutKind.Sequential)]
public struct PlayerScopeComponent : IComponent
{
    public PlayerId PlayerId;
}
