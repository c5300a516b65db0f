using System.Runtime.InteropServices;
using Friflo.Engine.ECS;

namespace OblivionMpCSharpMod.ECS.Components;

/// <summary>
/// The game's per-actor slot for applying the networked character identity. The game keeps what it
/// needs here; nothing in the mod reads it, it only passes it to the game beside the identity.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct LocalCharacterIdentityComponent : IComponent
{
}
