namespace BraviLor.Relay.Common.Oblivion.ECS.Values;

/// <summary>
/// The game's option bits of an AI package, carried from one game to another.
/// </summary>
[Flags]
public enum AiIntentFlags : uint
{
}
