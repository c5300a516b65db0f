namespace OblivionMpCSharpMod.Input;

/// <summary>
/// A key the game can report, by its virtual-key code, which is the number the game is handed when
/// a key is bound.
/// </summary>
public enum Key
{
    R = 0x52,
    NUM_SIX = 0x66,
    F5 = 0x74,
}
