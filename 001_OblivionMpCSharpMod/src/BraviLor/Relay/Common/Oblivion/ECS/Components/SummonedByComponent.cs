using System.Runtime.InteropServices;
using BraviLor.Api.Idents;
using BraviLor.Api.Multiplayer.ECS.Components;

namespace BraviLor.Relay.Common.Oblivion.ECS.Components;

/// <summary>
/// Who summoned a creature, and by which request, so every game brings it to the same master and
/// a summon that changed cell is still known as the same one.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct SummonedByComponent : INetworkedComponent
{
    /// <summary>The summoning player; <see cref="PlayerId.Invalid"/> when an npc summoned it.</summary>
    public PlayerId MasterPlayer;

    /// <summary>The summoning npc's server ref id, when no player summoned it.</summary>
    public uint MasterRefId;
    public uint RequestId;
}
