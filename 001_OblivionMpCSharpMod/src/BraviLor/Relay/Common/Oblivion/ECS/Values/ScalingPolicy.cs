namespace BraviLor.Relay.Common.Oblivion.ECS.Values;

/// <summary>
/// Whether the session scales the world to the players' levels.
/// </summary>
public enum ScalingPolicy : byte
{
    Off = 0,
    Scaled = 1,
}
