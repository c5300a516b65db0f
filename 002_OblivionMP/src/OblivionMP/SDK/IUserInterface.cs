namespace OblivionMP.SDK;

/// <summary>
/// Thin forwarding SDK services onto the host-app DI container, so mods reach the
/// same instances as everything else without mod-side factories or caching.
/// </summary>
public interface IUserInterface
{
    /// <summary>
    /// The duration defaults to 3 and the position defaults to Bottom.
    /// </summary>
    void ShowMessage(string message, OblivionMpCSharpMod.MessagePosition position = OblivionMpCSharpMod.MessagePosition.Bottom, float duration = 3f);
    void ShowInfoMessage(string message);
    void HideInfoMessage();
    /// <summary>
    /// The second and third lines default to empty strings.
    /// </summary>
    void ShowGameMessage(string mainText, string secondText = "", string thirdText = "");
    void HideGameMessage();
    bool IsCharacterCreatorOpen();
}
