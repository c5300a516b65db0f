using System.Runtime.InteropServices;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Native.LowLevel;
using BraviLor.Relay.Common.Oblivion.ECS.Values;

namespace BraviLor.Relay.Common.Oblivion.ECS.Components;

/// <summary>
/// The dialogue topics already said, so a line that is said once stays said in every game.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct SpokenTopicsComponent : INetworkedComponent
{
    public InlineList<FormId, Storage32<FormId>> Topics;
}
