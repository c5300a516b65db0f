namespace BraviLor.Relay.Common.Oblivion.ECS.Values;

/// <summary>
/// The kind of an AI package, the game's own number for it, carried from one game to another.
/// </summary>
public enum AiPackageType : byte
{
}
