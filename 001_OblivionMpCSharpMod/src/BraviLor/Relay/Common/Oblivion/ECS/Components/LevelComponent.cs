using System.Runtime.InteropServices;
using BraviLor.Api.Multiplayer.ECS.Components;

namespace BraviLor.Relay.Common.Oblivion.ECS.Components;

/// <summary>
/// An actor's level, which a spawn and the session's scaling use.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct LevelComponent : INetworkedComponent
{
    public ushort Level;
}
