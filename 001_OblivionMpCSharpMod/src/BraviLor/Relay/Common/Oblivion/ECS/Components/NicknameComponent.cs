using System.Runtime.InteropServices;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Native.Container;

namespace BraviLor.Relay.Common.Oblivion.ECS.Components;

/// <summary>
/// The name a player goes by, shown over their character in every game.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct NicknameComponent : INetworkedComponent
{
    public NativeString64 Nickname;
}
