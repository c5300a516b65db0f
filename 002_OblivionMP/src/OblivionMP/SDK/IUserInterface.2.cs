/*
 * Declares on-screen message calls plus a query that reports whether the character creator is
 * open.
 */
using OblivionMpCSharpMod;

namespace OblivionMp.Sdk;

public interface IUserInterface
{
    void ShowMessage(string message, MessagePosition position = MessagePosition.TopCenter, float duration = 3f);
    void ShowInfoMessage(string message);
    void HideInfoMessage();
    void ShowGameMessage(string mainText, string secondText = "", string thirdText = "");
    void HideGameMessage();
    bool IsCharacterCreatorOpen();
}
