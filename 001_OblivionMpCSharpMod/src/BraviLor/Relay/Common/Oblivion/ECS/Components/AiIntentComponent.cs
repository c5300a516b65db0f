using System.Runtime.InteropServices;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Native.LowLevel;
using BraviLor.Relay.Common.Oblivion.ECS.Values;

namespace BraviLor.Relay.Common.Oblivion.ECS.Components;

/// <summary>
/// The AI packages an actor runs on the client simulating it, in order, so every other client
/// runs the same ones on its copy.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct AiIntentComponent : INetworkedComponent
{
    public InlineList<AiIntentEntry, Storage32<AiIntentEntry>> Queue;

    /// <summary>The newest intent's number, which tells a receiver whether its queue is current.</summary>
    public ushort LastSeq;

    public readonly int QueueCount => Queue.Count;

    public readonly AiIntentEntry GetQueue(int index) => Queue[index];
}
