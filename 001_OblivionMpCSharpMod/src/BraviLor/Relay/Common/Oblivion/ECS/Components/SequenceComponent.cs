using System.Runtime.InteropServices;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Native.Container;

namespace BraviLor.Relay.Common.Oblivion.ECS.Components;

/// <summary>
/// The animation sequence a reference last played to its end, such as a gate that opened, so
/// every game shows it in that state.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct SequenceComponent : INetworkedComponent
{
    public NativeString64 LastFinished;
}
