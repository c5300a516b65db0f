using OblivionMpCSharpMod.ECS.Values;
using BraviLor.Api.Interop.Registry;
using BraviLor.Api.Mapping.Tags;
using BraviLor.Native;
using BraviLor.Native.Container;
using BraviLor.Relay.Common.Oblivion.Rpc;

namespace OblivionMpCSharpMod.GameEvents;

/// <summary>
/// Host's point of view, when the lockpicker's container slot is taken; the server holds the
/// lock until <see cref="LockpickAcceptedEvent"/> or <see cref="LockpickReleasedEvent"/>.
/// </summary>
[InteropType]
public partial struct LockpickRequestedEvent : IAlwaysPropagatesToEcsOnly
{
    /// <summary>
    /// Lock target; the server keys the held lock by this reference id until an accept or a release
    /// for the same id arrives.
    /// </summary>
    public uint RefId;
}

/// <summary>The request survived, the sender now owns the lock.</summary>
[InteropType]
public partial struct LockpickAcceptedEvent : IAlwaysPropagates
{
    public uint RefId;

    /// <summary>
    /// Built only from an id, so the accepting side needs nothing beyond the reference to claim
    /// ownership of the lock.
    /// </summary>
    public LockpickAcceptedEvent(uint refId) => RefId = refId;
}

/// <summary>Released one way or another: a duplicate, or the owner's own host disconnected with the lockpicking ongoing.</summary>
[InteropType]
public partial struct LockpickReleasedEvent : IAlwaysPropagatesToEcsOnly
{
    /// <summary>
    /// Same id as the matching request, so a release can clear whichever lock that request was
    /// holding.
    /// </summary>
    public uint RefId;
}

/// <summary>Host's point of view, the change is in the game, this is our record of it.</summary>
[InteropType]
public partial struct LockChangeRequestedEvent : IAlwaysPropagatesToEcsOnly
{
    public uint RefId;

    /// <summary>
    /// Carried together with IsLocked so a receiver applies both the level and the state from one
    /// message.
    /// </summary>
    public int Level;
    /// <summary>
    /// Byte flag rather than bool, keeping the interop layout fixed-size.
    /// </summary>
    public byte IsLocked;
    public LockChangeSource Source;
}
