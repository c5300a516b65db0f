/*
 * Wraps a native single-text info widget. BindNative validates and keeps the game's pointer table,
 * and SetText and SetVisibility call through it with Target as the first argument. Binding has to
 * happen first, since those calls do no checks of their own.
 */
using OblivionMpCSharpMod.Interop.Systems;
using BraviLor.Api.Attributes;

namespace OblivionMpCSharpMod.UI;

internal sealed class InfoMessageWidget : INativeBindable<InfoMessageWidget.NativeBinding>
{
    private NativeBinding _binding;
    public void BindNative(NativeBinding binding)
    {
        binding.EnsureValid();
        _binding = binding;
    }

    /// <summary>
    /// A pinned string ends in a null char, so the game reads it as a terminated UTF-16 string and
    /// may not keep the pointer past the call.
    /// </summary>
    public unsafe void SetText(string text)
    {
        fixed (char* chars = text)
        {
            _binding.SetText(_binding.Target, chars);
        }
    }

    public unsafe void SetVisibility(bool visible)
    {
        // The bool is sent as the int 1 or 0 that the native signature expects.
        _binding.SetVisibility(_binding.Target, visible ? 1 : 0);
    }

    [DeriveNativeBinding]
    public unsafe struct NativeBinding
    {
        public void* Target;
        public delegate* unmanaged[Cdecl]<void*, char*, void> SetText;
        public delegate* unmanaged[Cdecl]<void*, int, void> SetVisibility;

        public bool IsValid =>
            Target != null
            && SetText != null
            && SetVisibility != null;

        public void EnsureValid()
        {
            EnsureValid("NativeBinding");
        }

        /// <summary>
        /// Throws on the first null of Target, SetText and SetVisibility, in that order.
        /// EnsureValid() uses the path "NativeBinding", so a missing SetText reads
        /// "NativeBinding.SetText is null".
        /// </summary>
        public void EnsureValid(string path)
        {
            if (Target == null)
            {
                throw new InvalidOperationException(path + ".Target is null");
            }
            if (SetText == null)
            {
                throw new InvalidOperationException(path + ".SetText is null");
            }
            if (SetVisibility == null)
            {
                throw new InvalidOperationException(path + ".SetVisibility is null");
            }
        }
    }
}
