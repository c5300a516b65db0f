using System.Runtime.CompilerServices;
using BraviLor.Api.Interop;

namespace OblivionMpCSharpMod.Input;

internal partial class OblivionInputHandler : IDisposable
{
    private readonly PinnedDelegateStore _delegateStore = new();
    private readonly Lock _lock = new();
    private readonly Dictionary<KeyCombination, Combination> _combinations = new();

    public void Dispose()
    {
        _delegateStore.Dispose();
    }

    private sealed class Combination
    {
        /// <summary>
        /// Marks whether this combination has already been registered with the native side, so it
        /// is not bound twice.
        /// </summary>
        public bool BoundNatively;
        /// <summary>
        /// Replaced wholesale under the lock and never mutated in place, so Press can iterate a
        /// snapshot without locking.
        /// </summary>
        public volatile KeyBind[] Binds = [];
    }

    private delegate byte PressedDelegate();

    public void BindNative(NativeBinding binding)
    {
        using var lockScope = _lock.EnterScope();

        binding.EnsureValid();
        _binding = binding;
        // Combinations registered before a native binding existed get bound now.
        foreach ((KeyCombination combination, Combination combinationData) in _combinations)
        {
            BindNatively(combination, combinationData);
        }
    }

    public KeyBind RegisterKeydownEvent(Key key, ModifierKeys modifierKeys, KeySource source, Action<KeyBind> pressed)
    {
        KeyBind bind = new KeyBind(this, new KeyCombination(key, modifierKeys, source), pressed);

        using var lockScope = _lock.EnterScope();
        if (!_combinations.TryGetValue(bind.Combination, out Combination? combination))
        {
            combination = new Combination();
            _combinations.Add(bind.Combination, combination);
        }

        // Copy-on-write: builds a new array so a concurrent Press keeps reading the old one.
        combination.Binds = [..combination.Binds, bind];

        BindNatively(bind.Combination, combination);

        return bind;
    }

    internal void Remove(KeyBind bind)
    {
        using var lockScope = _lock.EnterScope();
        if (_combinations.TryGetValue(bind.Combination, out Combination? combination))
        {
            // The combination stays in the dictionary even when its last bind is removed. Press
            // then returns 0 for it.
            combination.Binds = combination.Binds.Where(other => other != bind).ToArray();
        }
    }

    /// <summary>
    /// Runs on the game thread. Returns 1 when at least one handler ran, which tells the native
    /// side the key was handled.
    /// </summary>
    private static byte Press(Combination combination)
    {
        KeyBind[] binds = combination.Binds;
        foreach (KeyBind keyBind in binds)
        {
            keyBind.Pressed(keyBind);
        }

        return (byte)(binds.Length > 0 ? 1 : 0);
    }
}
