using OblivionMpCSharpMod.Input;
using BraviLor.Api.Multiplayer.ECS.Systems;
using BraviLor.Sdk.Common.Api;
using BraviLor.Sdk.Common.Input;

namespace OblivionMp.Sdk.Internal;

/// <summary>
/// SDK mod wrapper for oblivion input.
/// </summary>
internal sealed class Input(OblivionInputHandler oblivionInputHandler, ReceiveSystem receiveSystem) : IInput, IInputApi
{
    private readonly OblivionInputHandler _oblivionInputHandler = oblivionInputHandler;
    private readonly ReceiveSystem _receiveSystem = receiveSystem;

    /// <summary>
    /// The public overloads return the bind so the caller can dispose it. The IInputApi overloads
    /// discard it.
    /// </summary>
    public IDisposable RegisterKeyBind(Key key, Action action, KeySource source = KeySource.GameAndUi) =>
        Bind(key, ModifierKeys.None, source, action);

    public IDisposable RegisterKeyBind(ModifierKeys modifiers, Key key, Action action, KeySource source = KeySource.GameAndUi) =>
        Bind(key, modifiers, source, action);

    void IInputApi.RegisterKeyBind(Key key, Action action, KeySource source) =>
        Bind(key, ModifierKeys.None, source, action);

    void IInputApi.RegisterKeyBind(ModifierKeys modifiers, Key key, Action action, KeySource source) =>
        Bind(key, modifiers, source, action);

    /// <summary>
    /// The action is not run inside the key-down callback. It is queued on the receive system's
    /// scheduler.
    /// </summary>
    private KeyBind Bind(Key key, ModifierKeys modifiers, KeySource source, Action action)
    {
        return _oblivionInputHandler.RegisterKeydownEvent(key, modifiers, source, bind =>
        {
            // The lambda is static and gets the bind and action as arguments. If the bind is no
            // longer bound when the queued work runs, the action is skipped.
            _receiveSystem.Scheduler.Schedule(static (_, pressed, run) =>
            {
                if (pressed.IsBound)
                {
                    run();
                }
            }, bind, action);
        });
    }

    public bool CanApplyInput() => _oblivionInputHandler.CanApplyInput();
}
