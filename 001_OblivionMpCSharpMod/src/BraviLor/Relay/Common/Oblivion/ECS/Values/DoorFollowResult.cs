namespace BraviLor.Relay.Common.Oblivion.ECS.Values;

/// <summary>
/// What became of an npc at a load door, as the server settled it.
/// </summary>
public enum DoorFollowResult : byte
{
    /// <summary>The npc took no load door.</summary>
    None = 0,

    /// <summary>The npc left through the door.</summary>
    Left = 1,

    /// <summary>The npc went through the door after a player, who is gone from this side.</summary>
    LeaveTargetGone = 2,

    /// <summary>The npc went through the door following its own package, after no player.</summary>
    LeftOnOwn = 3,
}
