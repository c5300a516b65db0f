using BraviLor.Sdk.Common.Input;

namespace OblivionMp.Sdk;

/// <summary>
/// Each key bind stays active until the returned IDisposable is disposed.
/// </summary>
public interface IInput
{
    IDisposable RegisterKeyBind(Key key, Action action, KeySource source = default);
    IDisposable RegisterKeyBind(ModifierKeys modifiers, Key key, Action action, KeySource source = default);
    bool CanApplyInput();
}
