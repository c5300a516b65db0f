using OblivionMpCSharpMod;
using OblivionMpCSharpMod.UI;

namespace OblivionMp.Sdk.Internal;

/// <summary>
/// Thin facade: each call forwards to one native HUD or widget control, so the widgets keep all
/// display state.
/// </summary>
internal sealed class UserInterface : IUserInterface, Api.IOblivionGameMessageApi
{
	public UserInterface(NativeHudControl hudControl, InfoMessageWidget infoMessageWidget, GameMessageWidget gameMessageWidget, NativeCharacterCreatorControl characterCreatorControl)
	{
		this.hudControl = hudControl;
		this.infoMessageWidget = infoMessageWidget;
		this.gameMessageWidget = gameMessageWidget;
		this.characterCreatorControl = characterCreatorControl;
	}

	public bool IsCharacterCreatorOpen()
	{
		return characterCreatorControl.IsAnyOpen();
	}

	public void ShowMessage(string message, MessagePosition position = default, float duration = 3f)
	{
		hudControl.ShowMessage(message, position, duration);	
	}

	private NativeHudControl hudControl;
	private InfoMessageWidget infoMessageWidget;
	private GameMessageWidget gameMessageWidget;
	private NativeCharacterCreatorControl characterCreatorControl;
	
	/// <summary>
	/// The text is set before the widget is shown so the old text never appears for a frame.
	/// </summary>
	public void ShowInfoMessage(string message)
	{
		infoMessageWidget.SetText(message);
		infoMessageWidget.SetVisibility(true);
	}

	public void HideInfoMessage()
	{
		infoMessageWidget.SetVisibility(false);
	}
	
	/// <summary>
	/// Unused lines default to empty strings, so text left by an earlier message is always
	/// overwritten.
	/// </summary>
	public void ShowGameMessage(string mainText, string secondText = "", string thirdText = "")
	{
		gameMessageWidget.SetMainText(mainText);
		gameMessageWidget.SetSecondText(secondText);
		gameMessageWidget.SetThirdText(thirdText);
		gameMessageWidget.SetVisibility(true);
	}
	
	public void HideGameMessage()
	{
		gameMessageWidget.SetVisibility(false);
	}
}
