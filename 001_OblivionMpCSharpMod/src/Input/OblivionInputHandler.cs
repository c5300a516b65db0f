using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using BraviLor.Api.Attributes;
using BraviLor.Api.Interop;

namespace OblivionMpCSharpMod.Input;

internal partial class OblivionInputHandler : IDisposable
{
    private readonly PinnedDelegateStore _delegateStore = new();
    private readonly Lock _lock = new();
    private readonly Dictionary<KeyCombination, Combination> _combinations = new();
    /// <summary>
    /// Default until the game hands its binding over; combinations registered before then are
    /// told to the game by BindNative.
    /// </summary>
    private NativeBinding _binding;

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

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate byte PressedDelegate();

    /// <summary>
    /// The game's side of key binds: it is told each combination once, with the function it calls
    /// on every key down of that combination.
    /// </summary>
    [DeriveNativeBinding]
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct NativeBinding
    {
        public void* Target;

        /// <summary>(target, key, modifiers, source, pressed); pressed returns 1 when a handler ran.</summary>
        public delegate* unmanaged[Cdecl]<void*, Key, ModifierKeys, KeySource, delegate* unmanaged[Cdecl]<byte>, void> BindKeydown;

        /// <summary>(target) → 1 while the game lets the player's input act, 0 in menus or the console.</summary>
        public delegate* unmanaged[Cdecl]<void*, byte> CanApplyInput;
    }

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

    /// <summary>
    /// Whether the game lets the player's input act right now; only the game knows (menus, the
    /// console, loading).
    /// </summary>
    public unsafe bool CanApplyInput() => _binding.CanApplyInput(_binding.Target) != 0;

    /// <summary>
    /// Tells the game about a combination the first time it can: once per combination, however many
    /// binds share it, since Press runs them all. Called under the lock.
    /// </summary>
    private unsafe void BindNatively(KeyCombination combination, Combination combinationData)
    {
        if (combinationData.BoundNatively || !_binding.IsValid) return;

        // Pinned for the handler's lifetime: the game keeps calling it after the last bind of the
        // combination is gone, and Press then answers 0.
        var pressed = (delegate* unmanaged[Cdecl]<byte>)_delegateStore.Pin<PressedDelegate>(() => Press(combinationData));
        _binding.BindKeydown(_binding.Target, combination.Key, combination.Modifiers, combination.Source, pressed);
        combinationData.BoundNatively = true;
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
