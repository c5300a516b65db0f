using System.Runtime.InteropServices;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Values;

namespace BraviLor.Relay.Common.Oblivion.ECS.Components;

/// <summary>
/// What a dropped item carries beyond its form and count, so it is picked up as it was dropped.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct DroppedItemExtraDataComponent(float durability, float charge) : INetworkedComponent
{
    /// <summary>Condition of the item; -1 when it has none of its own.</summary>
    public float Durability = durability;

    /// <summary>Enchantment charge left; -1 when it has none of its own.</summary>
    public float Charge = charge;

    /// <summary>Poison applied to the item; default when none is.</summary>
    public NetworkFormId Poison;
}
