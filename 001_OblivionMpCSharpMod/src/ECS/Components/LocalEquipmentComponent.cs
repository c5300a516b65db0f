using System.Runtime.InteropServices;
using Friflo.Engine.ECS;
using BraviLor.Native.Container;
using BraviLor.Native.LowLevel;
using BraviLor.Relay.Common.Oblivion;
using BraviLor.Relay.Common.Oblivion.ECS.Values;
using OblivionMpCSharpMod.ECS.Values;

namespace OblivionMpCSharpMod.ECS.Components;

/// <summary>
/// An actor's equipment as this client's game holds it, with local form ids. It goes both ways:
/// the networked equipment is written here for the game, and what the game leaves here is sent
/// back out for actors this client owns.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct LocalEquipmentComponent : IComponent
{
    private InlineList<LocalInventoryEntry, Storage32<LocalInventoryEntry>> _items;

    /// <summary>The poison on the equipped weapon, 0 for none.</summary>
    public FormId CurrentPoison;

    public readonly int ItemsCount => _items.Count;

    public readonly LocalInventoryEntry GetItem(int index) => _items[index];

    /// <summary>Replaces every entry, so an item unequipped on the sender goes here too.</summary>
    public void SetItems(in NativeList<LocalInventoryEntry> items) => _items.CopyFrom(in items);
}
