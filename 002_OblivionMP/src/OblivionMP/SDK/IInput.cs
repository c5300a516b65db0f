using System;
using OblivionMpCSharpMod.Input;

namespace OblivionMP.SDK;

/// <summary>
/// Thin forwarding SDK services onto the host-app DI container, so mods reach the
/// same instances as everything else without mod-side factories or caching.
/// </summary>
public interface IInput
{
    /// <summary>
    /// The returned IDisposable is the only handle to this binding; dispose it to remove the
    /// binding. The source defaults to Virtual.
    /// </summary>
    IDisposable RegisterKeyBind(Key key, Action action, KeySource source = KeySource.Virtual);
    /// <summary>
    /// Same as the overload above, but the action runs only with the given modifiers held.
    /// </summary>
    IDisposable RegisterKeyBind(ModifierKeys modifiers, Key key, Action action, KeySource source = KeySource.Virtual);
    bool          CanApplyInput();
}
