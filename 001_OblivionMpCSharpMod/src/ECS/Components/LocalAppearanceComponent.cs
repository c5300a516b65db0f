using System.Runtime.InteropServices;
using Friflo.Engine.ECS;

namespace OblivionMpCSharpMod.ECS.Components;

/// <summary>
/// The game's side of applying an actor's networked appearance. Cleared when the entity gets a new
/// actor, so the appearance is applied to that actor again.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct LocalAppearanceComponent : IComponent
{
    /// <summary>
    /// A byte rather than a bool so the layout the game reads is one plain byte.
    /// </summary>
    private byte _isAppearanceSynced;

    public bool IsAppearanceSynced
    {
        readonly get => _isAppearanceSynced != 0;
        set => _isAppearanceSynced = value ? (byte)1 : (byte)0;
    }
}
