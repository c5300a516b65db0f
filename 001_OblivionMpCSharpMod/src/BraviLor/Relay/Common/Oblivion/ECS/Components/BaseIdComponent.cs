using System.Runtime.InteropServices;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Values;

namespace BraviLor.Relay.Common.Oblivion.ECS.Components;

/// <summary>
/// The base form a reference is made from, which a client spawns the reference from when its game
/// has none.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct BaseIdComponent : INetworkedComponent
{
    public NetworkFormId BaseId;
}
