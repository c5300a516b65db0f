namespace BraviLor.Relay.Common.Oblivion.ECS.Values;

/// <summary>
/// The game's state of the path points linked to a reference, which a script can switch; carried
/// as the game gives it.
/// </summary>
public enum LinkedPathPoints : byte
{
}
