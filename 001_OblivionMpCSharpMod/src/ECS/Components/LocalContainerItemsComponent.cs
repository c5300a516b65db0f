using System.Runtime.InteropServices;
using Friflo.Engine.ECS;
using BraviLor.Native.Container;
using BraviLor.Native.LowLevel;
using BraviLor.Relay.Common.Oblivion.ECS.Values;
using OblivionMpCSharpMod.ECS.Values;

namespace OblivionMpCSharpMod.ECS.Components;

/// <summary>
/// A container's contents as this client's game should hold them, with local form ids; items
/// whose form is not here yet are left out until it is.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct LocalContainerItemsComponent : IComponent
{
    private InlineList<LocalInventoryEntry, Storage32<LocalInventoryEntry>> _items;

    /// <summary>Replaces every entry, so an item taken out on another client goes here too.</summary>
    public void SetItems(in NativeList<LocalInventoryEntry> items) => _items.CopyFrom(in items);
}
