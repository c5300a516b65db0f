using System.Runtime.InteropServices;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Native.Container;
using BraviLor.Native.LowLevel;
using BraviLor.Relay.Common.Oblivion.ECS.Values;

namespace BraviLor.Relay.Common.Oblivion.ECS.Components;

/// <summary>
/// A character's inventory, what it wears among it, and the poison on its weapon, with every form
/// named so all clients can resolve it.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct EquipmentComponent : INetworkedComponent
{
    /// <summary>The mapped fields a mod may set through the API, by their index in this struct.</summary>
    public static class Fields
    {
        public const int Items = 0;
    }

    public InlineList<InventoryEntry, Storage32<InventoryEntry>> Items;

    /// <summary>Poison applied to the equipped weapon; default when none is.</summary>
    public NetworkFormId CurrentPoison;

    public readonly int ItemsCount => Items.Count;

    public readonly InventoryEntry GetItems(int index) => Items[index];

    public void SetItems(int index, InventoryEntry entry) => Items[index] = entry;

    public void AddItems(InventoryEntry entry) => Items.Add(entry);

    public void RemoveAtItems(int index) => Items.RemoveAt(index);

    /// <summary>Replaces the whole inventory with the list's stacks.</summary>
    public void SetItems(ref NativeList<InventoryEntry> items) => Items.CopyFrom(in items);
}
