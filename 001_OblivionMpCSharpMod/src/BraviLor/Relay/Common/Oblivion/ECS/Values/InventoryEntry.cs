using System.Runtime.InteropServices;

namespace BraviLor.Relay.Common.Oblivion.ECS.Values;

/// <summary>
/// One stack in an inventory or a container, as every client can name its form.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct InventoryEntry(NetworkFormId formId, int count)
{
    public NetworkFormId FormId = formId;
    public int Count = count;

    /// <summary>Nonzero while the stack is equipped; a byte so the layout is one plain byte.</summary>
    public byte Worn;

    /// <summary>Condition of the item, as the game keeps it.</summary>
    public float Health;

    /// <summary>Enchantment charge left on the item.</summary>
    public float Charge;

    /// <summary>Poison applied to the item; default when none is.</summary>
    public NetworkFormId Poison;
}
