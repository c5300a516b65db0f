using BraviLor.Relay.Common.Oblivion.Rpc;
using OblivionMP.SDK.Common.Archetypes;

namespace OblivionMP.SDK.Common.Events;

/// <summary>
/// A player asks to pick a lock, by the server ref id of the locked reference; only one player at a
/// time may pick it.
/// </summary>
public struct LockpickClaimEvent
{
    public MainCharacter Picker;
    public uint RefId;
}

/// <summary>A player gave up the lock it had claimed, so someone else may pick it.</summary>
public struct LockpickReleaseEvent
{
    public MainCharacter Picker;
    public uint RefId;
}

/// <summary>Why a lockpick claim was refused.</summary>
public enum LockpickReject
{
    /// <summary>A handler cancelled the claim.</summary>
    Cancelled,

    /// <summary>The reference is not one the server keeps, so the picker's game decides alone.</summary>
    NotServerAuthored,

    /// <summary>The server has no entity for the reference, so the picker's game decides alone.</summary>
    LockpickNoEntity,

    /// <summary>Another player is picking the lock already.</summary>
    LockpickSomeoneElse,

    /// <summary>The claim was dropped without a decision.</summary>
    LockpickIgnored,
}

/// <summary>A player's game asks to lock or unlock a reference at a level.</summary>
public struct LockChangeEvent
{
    public MainCharacter Actor;
    public uint RefId;
    public bool IsLocked;
    public int Level;
    public LockChangeSource Source;
}

/// <summary>
/// Why a lock change was refused. The reasons are named by the mod that refuses it; the SDK only
/// logs them, and the server's state comes back.
/// </summary>
public enum LockChangeReject
{
}
