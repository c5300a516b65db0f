using System.Runtime.InteropServices;
using BraviLor.Api.Multiplayer.ECS.Components;

namespace BraviLor.Relay.Common.Oblivion.ECS.Components;

/// <summary>
/// A door's or container's lock, so a lock picked or opened in one game is open in every other.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct LockComponent : INetworkedComponent
{
    public int Level;

    /// <summary>A byte rather than a bool so the layout the game reads is one plain byte.</summary>
    private byte _isLocked;

    public bool IsLocked
    {
        readonly get => _isLocked != 0;
        set => _isLocked = value ? (byte)1 : (byte)0;
    }
}
