using System.Runtime.InteropServices;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Native.LowLevel;
using BraviLor.Relay.Common.Oblivion.ECS.Values;

namespace BraviLor.Relay.Common.Oblivion.ECS.Components;

/// <summary>
/// The game's global variables the players share, which scripts read as the state of the world.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct WorldStateComponent : INetworkedComponent
{
    public InlineList<GlobalValue, Storage32<GlobalValue>> Globals;
}
