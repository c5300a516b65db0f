using OblivionMpCSharpMod.Input;

namespace OblivionMP.SDK.Api;

/// <summary>
/// Older key-bind contract; its binds return nothing, so they last for the session. IInput returns
/// a handle that unbinds.
/// </summary>
[Obsolete("Use IInput instead.")]
public interface IInputApi
{
    void RegisterKeyBind(Key key, Action action, KeySource source = KeySource.GameAndUi);
    void RegisterKeyBind(ModifierKeys modifiers, Key key, Action action, KeySource source = KeySource.GameAndUi);
}
