using System.ComponentModel;
using BraviLor.Api.Interop.Registry;
using BraviLor.Api.Mapping.Tags;

namespace OblivionMpCSharpMod.GameEvents;

/// <summary>
/// Emitted when gameplay becomes active (main menu or loaded save).
/// Xbox OBSE 0008 has no native args; keep a placeholder for GAME layout parity.
/// </summary>
#pragma warning disable CS1591 // Missing XML comment
[EditorBrowsable(EditorBrowsableState.Never)]
[InteropType]
public partial struct GameLoadedEvent : IAlwaysPropagates, IInteropType
{
    /// <summary>Reserved; GAME variant may emit 0.</summary>
    public byte Reserved;

    /// <summary>
    /// The layout keeps one byte so the struct is not empty when crossing the native boundary.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static int Id;
    /// <summary>
    /// Returns the registry id shared by all instances.
    /// </summary>
    int IInteropType.GetClassId() => Id;
}
#pragma warning restore CS1591 // Missing XML comment
