using System.Runtime.InteropServices;
using BraviLor.Api.Multiplayer.ECS.Components;

namespace BraviLor.Relay.Common.Oblivion.ECS.Components;

/// <summary>
/// Where a reference's script runs, overriding the session's default for this reference.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct ScriptPolicyComponent : INetworkedComponent
{
    /// <summary>The game's code for the policy.</summary>
    public byte Policy;
}
