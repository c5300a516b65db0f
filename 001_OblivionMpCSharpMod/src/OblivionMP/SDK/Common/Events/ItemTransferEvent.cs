using System.Numerics;
using BraviLor.Api.Idents;
using BraviLor.Relay.Common.Oblivion.ECS.Values;
using BraviLor.Relay.Common.Oblivion.Rpc;

namespace OblivionMP.SDK.Common.Events;

/// <summary>
/// A game asks the server to move a stack of items from one holder to another: picked up, dropped,
/// bought, sold, taken from or put in a container. A drop also says where the item lands.
/// </summary>
public struct ItemTransferEvent
{
    public ItemTransferCause Cause;
    public ItemHolder From;
    public ItemHolder To;
    public ItemStackData Stack;

    /// <summary>The merchant's server ref id for a trade, 0 otherwise.</summary>
    public uint MerchantRefId;
    public int UnitValue;
    public int Price;

    /// <summary>Only set for a drop.</summary>
    public ItemPlacement Placement;
}

/// <summary>
/// Who holds items: nobody, a player (named by its id, since each game has its own ref ids for
/// player characters) or a reference named by its server ref id.
/// </summary>
public struct ItemHolder
{
    public ItemHolderKind Kind;
    public uint RefId;
    public PlayerId Player;

    /// <summary>A player's own character, named by the player's id.</summary>
    public static ItemHolder OfPlayer(PlayerId player) => new() { Kind = ItemHolderKind.LocalPlayer, Player = player };

    /// <summary>A reference, named by its server ref id.</summary>
    public static ItemHolder Of(ItemHolderKind kind, uint refId) => new() { Kind = kind, RefId = refId };
}

/// <summary>The items moved: the form, as a network form id, and the state of the stack.</summary>
public struct ItemStackData
{
    public NetworkFormId BaseId;
    public int Count;
    public float Durability;
    public float Charge;
}

/// <summary>Where a dropped item lands.</summary>
public struct ItemPlacement
{
    public FullCellId Cell;
    public Vector3 Position;
    public float Rotation;
}
