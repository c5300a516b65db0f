using System.Runtime.InteropServices;
using BraviLor.Api.Multiplayer.ECS.Components;

namespace BraviLor.Relay.Common.Oblivion.ECS.Components;

/// <summary>
/// Where scripts run for references with no policy of their own.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct ScriptPolicyDefaultComponent : INetworkedComponent
{
    /// <summary>The game's code for the policy.</summary>
    public byte Policy;
}
