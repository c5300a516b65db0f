using System.Runtime.InteropServices;
using Friflo.Engine.ECS;

namespace OblivionMpCSharpMod.ECS.Components;

/// <summary>
/// How much of the entity's model the game holds back from drawing, from 0 (fully drawn) to 1
/// (hidden), without touching its pose. Local only: another client draws its own way.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct LocalVisibilityComponent : IComponent
{
    public float Hidden;
}
