// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using System.Runtime.InteropServices;
using BraviLor.Api.Idents;
using BraviLor.Api.Multiplayer.ECS.Values;
using Friflo.Engine.ECS;

namespace BraviLor.Api.Multiplayer.ECS.Components;

/// <summary>What every networked entity carries: its network id, its owner and its archetype.</summary>
[StructLayout(LayoutKind.Sequential)]
public struct MetadataComponent : IComponent
{
    public NetworkId NetId;
    public PlayerId Owner;
    public ArchetypeId Archetype;
}
