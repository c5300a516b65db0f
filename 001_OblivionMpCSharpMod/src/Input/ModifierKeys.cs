namespace OblivionMpCSharpMod.Input;

/// <summary>
/// The modifiers that must be held with a key. Flags, so a bind can ask for several at once
/// (<c>Control | Shift</c>).
/// </summary>
[Flags]
public enum ModifierKeys
{
    None = 0,
    Control = 2,
    Shift = 4,
}
