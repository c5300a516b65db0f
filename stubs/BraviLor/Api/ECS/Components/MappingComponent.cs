// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using System.Runtime.InteropServices;
using Friflo.Engine.ECS;

namespace BraviLor.Api.ECS.Components;

/// <summary>Ties an entity to the game object that shows it in the game; default is none.</summary>
[StructLayout(LayoutKind.Sequential)]
public struct MappingComponent<T>(T gameObject) : IComponent where T : unmanaged
{
    public T GameObject = gameObject;

    /// <summary>The game object under the name the generated accessors use.</summary>
    public readonly T InGameKey => GameObject;
}
