namespace OblivionMpCSharpMod.GameEvents.Values;

/// <summary>
/// Why the game asked to save, as the game reports it in <see cref="GameSaveRequestedEvent"/>;
/// the mod passes the value on without reading it.
/// </summary>
public enum SaveReason : byte
{
}
