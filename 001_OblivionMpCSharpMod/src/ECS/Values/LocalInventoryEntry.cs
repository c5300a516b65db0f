using System.Runtime.InteropServices;

namespace OblivionMpCSharpMod.ECS.Values;

/// <summary>
/// An inventory entry as this client's game knows it: the networked entry with its form and poison
/// translated to local form ids, since a dynamic form has a different id in each game.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct LocalInventoryEntry
{
    /// <summary>0 marks an empty entry, which is never sent.</summary>
    public uint FormId;
    public int Count;
    public byte Worn;
    public float Health;
    public float Charge;

    /// <summary>The poison applied to the item, 0 for none.</summary>
    public uint Poison;
}
