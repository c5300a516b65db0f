using System.Runtime.InteropServices;
using BraviLor.Api.Idents;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Values;

namespace BraviLor.Relay.Common.Oblivion.ECS.Components;

/// <summary>
/// What became of an npc at a load door, as the server settled it, and after whom it went.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct DoorFollowComponent : INetworkedComponent
{
    public DoorFollowResult Result;

    /// <summary>The player the npc went after; <see cref="PlayerId.Invalid"/> when it went on its own.</summary>
    public PlayerId FollowedPlayer;
}
