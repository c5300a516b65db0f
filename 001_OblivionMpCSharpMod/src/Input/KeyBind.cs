/*
 * Pairs a key combination with a handler registered on OblivionInputHandler; disposing removes it
 * from the handler at most once, guarded by an atomic flag.
 */
using BraviLor.Api.Multiplayer.Client;

namespace OblivionMpCSharpMod.Input;

internal readonly record struct KeyCombination(Key Key, ModifierKeys Modifiers, KeySource Source);

internal sealed class KeyBind(OblivionInputHandler handler, KeyCombination combination, Action<KeyBind> pressed) : IDisposable
{
    private readonly OblivionInputHandler _handler = handler;
    private int _removed = 0;

    public KeyCombination Combination { get; } = combination;
    /// <summary>
    /// IMPORTANT: this action is called on the game thread
    /// </summary>
    public Action<KeyBind> Pressed { get; } = pressed;

    public bool IsBound => Volatile.Read(ref _removed) == 0;

    public void Dispose()
    {
        // Exchange lets only the first Dispose, even under a race, call Remove; IsBound turns
        // false as soon as the flag is set.
        if (Interlocked.Exchange(ref _removed, 1) == 0)
        {
            _handler.Remove(this);
        }
    }
}
