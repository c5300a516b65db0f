using System.Runtime.InteropServices;
using BraviLor.Api.Idents;
using BraviLor.Api.Multiplayer.ECS.Components;

namespace BraviLor.Relay.Common.Oblivion.ECS.Components;

/// <summary>
/// Who rides a horse, as the server records it, so a game that loads the horse later can seat the
/// rider on it.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct RiddenByComponent : INetworkedComponent
{
    /// <summary>The riding player; <see cref="PlayerId.Invalid"/> when no player rides it.</summary>
    public PlayerId Rider;

    /// <summary>The riding npc's ref id, when an npc rides it.</summary>
    public uint RiderRefId;
}
