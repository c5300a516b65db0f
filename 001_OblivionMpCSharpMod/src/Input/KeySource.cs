namespace OblivionMpCSharpMod.Input;

/// <summary>
/// Where the game watches for a bound key. The SDK's two generations name the window's key
/// messages differently; the names stand for one value, so a bind made under either reaches the
/// same source, and the default is that source.
/// </summary>
public enum KeySource
{
    /// <summary>The key messages of the game's window: heard in gameplay and in menus and pages alike.</summary>
    GameAndUi = 0,
    Virtual = GameAndUi,
    Keyboard = GameAndUi,

    /// <summary>The game's own poll of the key state each frame: heard only while gameplay takes input.</summary>
    Polled = 1,
}
