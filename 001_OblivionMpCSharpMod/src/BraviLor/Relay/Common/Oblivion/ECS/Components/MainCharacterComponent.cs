using System.Runtime.InteropServices;
using BraviLor.Api.Idents;
using BraviLor.Api.Multiplayer.ECS.Components;

namespace BraviLor.Relay.Common.Oblivion.ECS.Components;

/// <summary>
/// Marks a player's own character and names the player it belongs to.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct MainCharacterComponent : INetworkedComponent
{
    public PlayerId PlayerId;
}
