using System.Runtime.InteropServices;
using BraviLor.Api.Multiplayer.ECS.Components;

namespace BraviLor.Relay.Common.Oblivion.ECS.Components;

/// <summary>
/// Whether a door stands open, as the server settled the players' requests to open or close it.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct DoorwayComponent : INetworkedComponent
{
    /// <summary>A byte rather than a bool so the layout the game reads is one plain byte.</summary>
    private byte _isOpen;

    public bool IsOpen
    {
        readonly get => _isOpen != 0;
        set => _isOpen = value ? (byte)1 : (byte)0;
    }
}
