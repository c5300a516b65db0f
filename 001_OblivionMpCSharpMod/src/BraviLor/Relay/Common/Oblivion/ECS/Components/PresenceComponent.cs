using System.Runtime.InteropServices;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Values;

namespace BraviLor.Relay.Common.Oblivion.ECS.Components;

/// <summary>
/// Whether a reference is there at all, and whether it stands open, as scripts switch them.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct PresenceComponent : INetworkedComponent
{
    public PresenceFlag Flags;

    /// <summary>A disabled reference is hidden in every game and lets go of its actor.</summary>
    public readonly bool IsDisabled => (Flags & PresenceFlag.Disabled) != 0;
}
