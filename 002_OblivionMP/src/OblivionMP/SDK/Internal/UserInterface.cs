/*
 * Forwards HUD messages, a single-text info widget, a three-line game message widget and the
 * character creator's open state to native UI objects. Show methods set text before making a
 * widget visible. Hide methods only change visibility, so the old text stays until the next show.
 */
using OblivionMpCSharpMod;
using OblivionMpCSharpMod.UI;
using OblivionMP.SDK.Api;

namespace OblivionMP.SDK.Internal;

internal sealed class UserInterface : IUserInterface, IOblivionGameMessageApi
{
    public UserInterface(
        NativeHudControl hudControl,
        InfoMessageWidget infoMessageWidget,
        GameMessageWidget gameMessageWidget,
        NativeCharacterCreatorControl characterCreatorControl)
    {
        _hudControl = hudControl;
        _infoMessageWidget = infoMessageWidget;
        _gameMessageWidget = gameMessageWidget;
        _characterCreatorControl = characterCreatorControl;
    }

    /// <summary>
    /// True if the native control reports any character creator open.
    /// </summary>
    public bool IsCharacterCreatorOpen() => _characterCreatorControl.IsAnyOpen();

    public void ShowMessage(
        string message,
        MessagePosition position = MessagePosition.Bottom,
        float duration = 3.0f)
        => _hudControl.ShowMessage(message, position, duration);

    public void ShowInfoMessage(string message)
    {
        _infoMessageWidget.SetText(message);
        _infoMessageWidget.SetVisibility(true);
    }
    
    public void HideInfoMessage() => _infoMessageWidget.SetVisibility(false);

    /// <summary>
    /// Omitted lines are set to the empty string, which overwrites anything a previous call left in
    /// them.
    /// </summary>
    public void ShowGameMessage(string mainText, string secondText = "", string thirdText = "")
    {
        _gameMessageWidget.SetMainText(mainText);
        _gameMessageWidget.SetSecondText(secondText);
        _gameMessageWidget.SetThirdText(thirdText);
        _gameMessageWidget.SetVisibility(true);
    }

    public void HideGameMessage() => _gameMessageWidget.SetVisibility(false);

    private readonly NativeHudControl _hudControl;
    private readonly InfoMessageWidget _infoMessageWidget;
    private readonly GameMessageWidget _gameMessageWidget;
    private readonly NativeCharacterCreatorControl _characterCreatorControl;
}
