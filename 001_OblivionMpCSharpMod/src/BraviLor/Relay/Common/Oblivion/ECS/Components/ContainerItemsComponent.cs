using System.Runtime.InteropServices;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Native.LowLevel;
using BraviLor.Relay.Common.Oblivion.ECS.Values;

namespace BraviLor.Relay.Common.Oblivion.ECS.Components;

/// <summary>
/// What a container holds, as the server keeps it, with every form named so all clients can
/// resolve it.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct ContainerItemsComponent : INetworkedComponent
{
    public InlineList<InventoryEntry, Storage32<InventoryEntry>> Items;

    public readonly int ItemsCount => Items.Count;

    public readonly InventoryEntry GetItems(int index) => Items[index];
}
