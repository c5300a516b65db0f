using System.Runtime.InteropServices;
using BraviLor.Api.Multiplayer.ECS.Components;

namespace BraviLor.Relay.Common.Oblivion.ECS.Components;

/// <summary>
/// The arrows an actor carries, which show in its quiver in every game.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct QuiverComponent : INetworkedComponent
{
    /// <summary>The mapped fields a mod may set through the API, by their index in this struct.</summary>
    public static class Fields
    {
        public const int ArrowCount = 1;
    }

    /// <summary>A byte rather than a bool so the layout the game reads is one plain byte.</summary>
    private byte _hasQuiver;

    public int ArrowCount;

    public bool HasQuiver
    {
        readonly get => _hasQuiver != 0;
        set => _hasQuiver = value ? (byte)1 : (byte)0;
    }
}
