namespace BraviLor.Relay.Common.Oblivion.ECS.Values;

/// <summary>
/// How a character consumed an item, as the game tells it.
/// </summary>
public enum ConsumeKind : byte
{
}
