using System.Runtime.InteropServices;
using BraviLor.Api.Multiplayer.ECS.Components;

namespace BraviLor.Relay.Common.Oblivion.ECS.Components;

/// <summary>
/// On a cell's entity: whether the server already knows the cell's references, which a client must
/// wait for before it links entities to actors or makes its own.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct CellDiscoveryComponent : INetworkedComponent
{
    /// <summary>A byte rather than a bool so the layout the game reads is one plain byte.</summary>
    private byte _isDiscovered;

    public bool IsDiscovered
    {
        readonly get => _isDiscovered != 0;
        set => _isDiscovered = value ? (byte)1 : (byte)0;
    }
}
