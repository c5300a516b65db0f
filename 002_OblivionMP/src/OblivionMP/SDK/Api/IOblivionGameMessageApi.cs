/*
 * Declares timed, positioned messages, plus an info message and a three-part game message that
 * each have their own hide call.
 */
using OblivionMpCSharpMod;

namespace OblivionMP.SDK.Api;

[Obsolete("Use IUserInterface instead.")]
public interface IOblivionGameMessageApi
{
    void ShowMessage(string message, MessagePosition position = MessagePosition.TopCenter, float duration = 3.0f);
    void ShowInfoMessage(string message);
    void HideInfoMessage();

    void ShowGameMessage(string mainText, string secondText = "", string thirdText = "");
    void HideGameMessage();
}
