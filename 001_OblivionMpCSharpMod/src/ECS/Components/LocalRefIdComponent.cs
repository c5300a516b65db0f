using System.Runtime.InteropServices;
using Friflo.Engine.ECS;

namespace OblivionMpCSharpMod.ECS.Components;

/// <summary>
/// This client's own reference id for the entity's game object. Each client numbers the references
/// it spawns itself, so the id is never sent; 0 means no game object here yet.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct LocalRefIdComponent : IComponent
{
    public uint RefId;
}
