using System.Runtime.InteropServices;
using Friflo.Engine.ECS;

namespace OblivionMpCSharpMod.ECS.Components;

/// <summary>
/// Whether the entity currently has a game object of this client bound to it. Set when the actor
/// is materialized or taken back, cleared when it is let go.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct LocalSyncedComponent : IComponent
{
    /// <summary>
    /// A byte rather than a bool so the layout the game reads is one plain byte.
    /// </summary>
    private byte _isSynced;

    public bool IsSynced
    {
        readonly get => _isSynced != 0;
        set => _isSynced = value ? (byte)1 : (byte)0;
    }
}
