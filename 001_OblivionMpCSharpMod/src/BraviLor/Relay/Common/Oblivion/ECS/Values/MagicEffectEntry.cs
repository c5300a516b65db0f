using System.Runtime.InteropServices;

namespace BraviLor.Relay.Common.Oblivion.ECS.Values;

/// <summary>
/// One effect of a potion, spell or enchantment, with the numbers the game keeps for it. The game
/// fills these in lists through a pointer, so the layout is plain.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct MagicEffectEntry
{
    /// <summary>The magic effect's four-letter code, packed as the game packs it.</summary>
    public uint EffectCode;
    public int Magnitude;
    public int Area;
    public int Duration;

    /// <summary>Self, touch or target, as the game numbers them.</summary>
    public int Range;

    /// <summary>The actor value the effect works on, for effects that name one.</summary>
    public int ActorValue;
}
