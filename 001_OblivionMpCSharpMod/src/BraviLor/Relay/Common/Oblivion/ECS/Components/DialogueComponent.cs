using System.Runtime.InteropServices;
using BraviLor.Api.Multiplayer.ECS.Components;

namespace BraviLor.Relay.Common.Oblivion.ECS.Components;

/// <summary>
/// The conversation a player is in, so the other games know who is talking to whom and about what.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct DialogueComponent : INetworkedComponent
{
    /// <summary>The reference spoken to; 0 while in no conversation.</summary>
    public uint TalkingToRefId;
    public FormId Topic;
}
