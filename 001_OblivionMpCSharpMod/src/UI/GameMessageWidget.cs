/*
 * Wraps a native three-line message widget behind function pointers handed over by the game.
 * BindNative checks and stores the pointer table, and each setter forwards to its pointer with the
 * stored Target as the first argument. BindNative must run before any setter, because the setters
 * call through _binding without checking it, and an unbound struct holds only null pointers.
 */
using OblivionMpCSharpMod.Interop.Systems;
using BraviLor.Api.Attributes;

namespace OblivionMpCSharpMod.UI;

internal sealed class GameMessageWidget : INativeBindable<GameMessageWidget.NativeBinding>
{
    private NativeBinding _binding;
    public void BindNative(NativeBinding binding)
    {
        // Checking before storing means a rejected binding leaves any earlier one in place.
        binding.EnsureValid();
        _binding = binding;
    }

    /// <summary>
    /// A pinned string ends in a null char, so the game reads it as a terminated UTF-16 string and
    /// may not keep the pointer past the call.
    /// </summary>
    public unsafe void SetMainText(string text)
    {
        fixed (char* chars = text)
        {
            _binding.SetMainText(_binding.Target, chars);
        }
    }

    public unsafe void SetSecondText(string text)
    {
        fixed (char* chars = text)
        {
            _binding.SetSecondText(_binding.Target, chars);
        }
    }

    public unsafe void SetThirdText(string text)
    {
        fixed (char* chars = text)
        {
            _binding.SetThirdText(_binding.Target, chars);
        }
    }

    public unsafe void SetVisibility(bool visible)
    {
        // The native side takes an int flag, so true is passed as 1 and false as 0.
        _binding.SetVisibility(_binding.Target, visible ? 1 : 0);
    }

    [DeriveNativeBinding]
    public unsafe struct NativeBinding
    {
        public void* Target;
        public delegate* unmanaged[Cdecl]<void*, char*, void> SetMainText;
        public delegate* unmanaged[Cdecl]<void*, char*, void> SetSecondText;
        public delegate* unmanaged[Cdecl]<void*, char*, void> SetThirdText;
        public delegate* unmanaged[Cdecl]<void*, int, void> SetVisibility;

        /// <summary>
        /// This is the non-throwing form of EnsureValid: it is true only when Target and all four
        /// function pointers are set.
        /// </summary>
        public bool IsValid =>
            Target != null
            && SetMainText != null
            && SetSecondText != null
            && SetThirdText != null
            && SetVisibility != null;

        public void EnsureValid()
        {
            EnsureValid("NativeBinding");
        }

        /// <summary>
        /// Checks the fields in declaration order and throws on the first null one, naming it under
        /// path. With the default path, an unset SetSecondText gives "NativeBinding.SetSecondText
        /// is null".
        /// </summary>
        public void EnsureValid(string path)
        {
            if (Target == null)
            {
                throw new InvalidOperationException(path + ".Target is null");
            }
            if (SetMainText == null)
            {
                throw new InvalidOperationException(path + ".SetMainText is null");
            }
            if (SetSecondText == null)
            {
                throw new InvalidOperationException(path + ".SetSecondText is null");
            }
            if (SetThirdText == null)
            {
                throw new InvalidOperationException(path + ".SetThirdText is null");
            }
            if (SetVisibility == null)
            {
                throw new InvalidOperationException(path + ".SetVisibility is null");
            }
        }
    }
}
