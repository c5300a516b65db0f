namespace OblivionMpCSharpMod;

/// <summary>
/// Where the game shows a HUD message. Passed to the game as its int value; the first member is
/// the default, so a defaulted position shows at the top centre.
/// </summary>
public enum MessagePosition
{
    TopCenter,
    TopLeft,
    Center,
    Bottom,

    /// <summary>The name some callers use for <see cref="TopCenter"/>.</summary>
    Top = TopCenter,
}
