namespace OblivionMpCSharpMod;

/// <summary>
/// The character creation menus the game can open for the local player. Passed to the game as its
/// int value.
/// </summary>
internal enum CharacterMenu
{
    CharacterCreator,
    ClassMenu,
    BirthSignMenu,
}
