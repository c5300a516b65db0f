using System.Runtime.InteropServices;

namespace OblivionMpCSharpMod.ECS.Values;

/// <summary>
/// A spell the local player's game made, as the game reports it: its local form id, its data, and
/// the slice of the shared effect list that holds its effects.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct LocalSpellFormEntry
{
    public uint LocalFormId;

    /// <summary>Index of the first effect in the effect list the game fills beside the entries.</summary>
    public int EffectStart;
    public int EffectCount;

    public int MagickaCost;
    public byte SpellType;
    public byte Flags;
}
