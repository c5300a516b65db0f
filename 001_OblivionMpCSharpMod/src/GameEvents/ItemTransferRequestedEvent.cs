using System.ComponentModel;
using System.Numerics;
using Friflo.Engine.ECS;
using BraviLor.Api.Interop.Registry;
using BraviLor.Api.Mapping.Tags;
using BraviLor.Relay.Common.Oblivion.Rpc;

namespace OblivionMpCSharpMod.GameEvents;

/// <summary>
/// Local player is transferring an item to or from another entity.
/// An 'item' is a Base object- which can have different natures of use,
/// e.g Weapon, Armor, Ingredient, Potion, Tool etc.
///
/// Do not confuse this with an 'object' Reference (Ref) which would be a 'placed' version that can
/// be selected and interacted with, picked up or dropped.
///
/// Core transfer fields: FromRefId, ToRefId, BaseId, Count, Durability (-1 when unset).
///
/// Auxiliary fields default to 0/unset
/// when the pipeline does not capture richer context (e.g. merchant markup).
/// </summary>
[EditorBrowsable(EditorBrowsableState.Never)]
#pragma warning disable CS1591 // Missing XML comment
[InteropType]
public partial struct ItemTransferRequestedEvent : IAlwaysPropagatesToEcsOnly, IInteropType
{
    /// <summary>
    /// Each ref id is the placed reference on one side of the transfer, while BaseId names the item
    /// type.
    /// </summary>
    public uint FromRefId;
    public uint ToRefId;
    public uint BaseId;
    /// <summary>
    /// Number of items moved.
    /// </summary>
    public int Count;

    /// <summary>
    /// Durability multiplier (0–1).
    /// -1 when durability is unset and should be ignored.
    /// </summary>
    public float Durability;

    /// <summary>
    /// Item charge; -1 when unset.
    /// </summary>
    public float Charge;

    // ── Auxiliary context (defaults until richer hooks emit these) ──────────

    /// <summary>Merchant involved in buy/sell when known; otherwise 0.</summary>
    public uint MerchantRefId;
    /// <summary>Per-item gold value when known; otherwise 0.</summary>
    public int UnitValue;
    /// <summary>Total transaction price when known; otherwise 0.</summary>
    public int Price;
    /// <summary>Drop position or container spatial; otherwise zero.</summary>
    public Vector3 Position;
    /// <summary>Drop rotation (degrees); otherwise 0.</summary>
    public float Rotation;
    /// <summary>Non-zero if transfer occurred in exterior space; otherwise 0.</summary>
    public int IsExterior;
    /// <summary>Cell grid X; otherwise 0.</summary>
    public int CellX;
    /// <summary>Cell grid Y; otherwise 0.</summary>
    public int CellY;

    /// <summary>
    /// Cause and holder kinds tell whether each side is a container, an actor or the world, which
    /// explains the meaning of the ref ids.
    /// </summary>
    public ItemTransferCause Cause;
    public ItemHolderKind FromKind;
    public ItemHolderKind ToKind;

    /// <summary>
    /// Class id is assigned by the interop registry.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static int Id;
    int IInteropType.GetClassId() => Id;
}
#pragma warning restore CS1591 // Missing XML comment
