using System.Runtime.InteropServices;
using BraviLor.Api.Multiplayer.ECS.Components;

namespace BraviLor.Relay.Common.Oblivion.ECS.Components;

/// <summary>
/// Whether a plant was harvested, so what one player picked is gone for everyone.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct FloraComponent : INetworkedComponent
{
    /// <summary>A byte rather than a bool so the layout the game reads is one plain byte.</summary>
    private byte _isHarvested;

    public bool IsHarvested
    {
        readonly get => _isHarvested != 0;
        set => _isHarvested = value ? (byte)1 : (byte)0;
    }
}
