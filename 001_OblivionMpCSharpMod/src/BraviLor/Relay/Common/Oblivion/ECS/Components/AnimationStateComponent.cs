using System.Runtime.InteropServices;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Values;

namespace BraviLor.Relay.Common.Oblivion.ECS.Components;

/// <summary>
/// The state bits of an actor's character, which pick the animations it plays beside its
/// movement, such as holding a torch.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct AnimationStateComponent : INetworkedComponent
{
    public CharacterFlag3p CharacterStateFlags;
}
