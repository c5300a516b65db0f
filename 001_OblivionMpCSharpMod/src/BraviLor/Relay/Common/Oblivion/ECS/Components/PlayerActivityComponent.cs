using System.Runtime.InteropServices;
using BraviLor.Api.Multiplayer.ECS.Components;

namespace BraviLor.Relay.Common.Oblivion.ECS.Components;

/// <summary>
/// What a player's character is busy with, which group actions such as a shared wait respect.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct PlayerActivityComponent : INetworkedComponent
{
    /// <summary>Bytes rather than bools so the layout the game reads is plain bytes.</summary>
    private byte _inCombat;
    private byte _inDialogue;

    public bool InCombat
    {
        readonly get => _inCombat != 0;
        set => _inCombat = value ? (byte)1 : (byte)0;
    }

    public bool InDialogue
    {
        readonly get => _inDialogue != 0;
        set => _inDialogue = value ? (byte)1 : (byte)0;
    }
}
