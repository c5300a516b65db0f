// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
namespace BraviLor.Api.Multiplayer.Common;

/// <summary>Why another player now counts as inside the local player's area.</summary>
public enum OtherPlayerInsideAreaReason
{
    /// <summary>They joined the area after the local player.</summary>
    Joined,

    /// <summary>They were already there when the local player joined.</summary>
    AlreadyInside,
}

/// <summary>Why another player no longer counts as inside the local player's area.</summary>
public enum OtherPlayerOutsideAreaReason
{
    /// <summary>They left the area.</summary>
    Left,

    /// <summary>They lost or ended their connection.</summary>
    Disconnected,

    /// <summary>The local player left the area, so nobody is inside it any more as far as this client knows.</summary>
    LocalPlayerLeft,
}
