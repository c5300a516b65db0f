/*
 * Registers key binds with OblivionInputHandler. On keydown, it defers the action through the
 * ReceiveSystem scheduler instead of running it inside the input callback. Both the IInput
 * overloads, which return the bind as IDisposable, and the void IInputApi overloads route to Bind,
 * with ModifierKeys.None when no modifiers are given.
 */
using System;
using OblivionMpCSharpMod.Input;
using BraviLor.Api.Multiplayer.ECS.Systems;
using OblivionMP.SDK.Api;

namespace OblivionMP.SDK.Internal;

internal sealed class Input : IInput, IInputApi
{
    public Input(OblivionInputHandler oblivionInputHandler, ReceiveSystem receiveSystem)
    {
        _oblivionInputHandler = oblivionInputHandler;
        _receiveSystem = receiveSystem;
    }
    
    public IDisposable RegisterKeyBind(Key key, Action action, KeySource source = KeySource.Keyboard)
        => Bind(key, ModifierKeys.None, source, action);

    public IDisposable RegisterKeyBind(ModifierKeys modifiers, Key key, Action action, KeySource source = KeySource.Keyboard)
        => Bind(key, modifiers, source, action);

    /// <summary>The older contract's binds are not handed back, so they last for the session.</summary>
    void IInputApi.RegisterKeyBind(Key key, Action action, KeySource source)
        => Bind(key, ModifierKeys.None, source, action);

    void IInputApi.RegisterKeyBind(ModifierKeys modifiers, Key key, Action action, KeySource source)
        => Bind(key, modifiers, source, action);

    /// <summary>
    /// The scheduled lambda is static and gets the bind and action as arguments, so it captures
    /// nothing. IsBound is checked when the queued work runs, not at keydown, so a bind that stops
    /// being bound in between does not fire.
    /// </summary>
    private KeyBind Bind(Key key, ModifierKeys modifiers, KeySource source, Action action)
        => _oblivionInputHandler.RegisterKeydownEvent(key, modifiers, source, bind => {
            _receiveSystem.Scheduler.Schedule(static (_, pressed, run) => {
                if (pressed.IsBound) {
                    run();
                }
            }, bind, action);
        });
    
    /// <summary>
    /// Straight pass-through to the input handler's own check.
    /// </summary>
    public bool CanApplyInput()
        => _oblivionInputHandler.CanApplyInput();
    
    private readonly OblivionInputHandler _oblivionInputHandler;
    private readonly ReceiveSystem _receiveSystem;
}
