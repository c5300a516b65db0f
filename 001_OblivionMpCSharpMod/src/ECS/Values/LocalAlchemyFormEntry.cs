using System.Runtime.InteropServices;
using BraviLor.Native.Container;

namespace OblivionMpCSharpMod.ECS.Values;

/// <summary>
/// A potion the local player's game made, as the game reports it: its local form id, its data, and
/// the slice of the shared effect list that holds its effects.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct LocalAlchemyFormEntry
{
    public uint LocalFormId;

    /// <summary>Index of the first effect in the effect list the game fills beside the entries.</summary>
    public int EffectStart;
    public int EffectCount;

    public int Value;
    public float Weight;
    public byte Flags;
    public NativeString64 Name;
    public NativeString256 ModelPath;
    public NativeString256 IconPath;
}
