using System.Runtime.InteropServices;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Values;

namespace BraviLor.Relay.Common.Oblivion.ECS.Components;

/// <summary>
/// Whether the session scales the world to the players' levels, set on the session entity.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct ScalingComponent : INetworkedComponent
{
    public ScalingPolicy Policy;
}
