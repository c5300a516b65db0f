/*
 * Wraps the game's ping indicator through native function pointers. BindNative validates and
 * stores the table, then SetPingValue and SetVisibility forward to it with the stored Target.
 * Those two methods call through _binding without checks, so BindNative has to be called first.
 */
using OblivionMpCSharpMod.Interop.Systems;
using BraviLor.Api.Attributes;

namespace OblivionMpCSharpMod.UI;

internal sealed class PingIndicatorWidget : INativeBindable<PingIndicatorWidget.NativeBinding>
{
    private NativeBinding _binding;
    public void BindNative(NativeBinding binding)
    {
        binding.EnsureValid();
        _binding = binding;
    }

    public unsafe void SetPingValue(int pingMs)
    {
        // The int ping is widened to the long that the native signature takes, so any int value
        // passes without loss.
        _binding.SetPingValue(_binding.Target, pingMs);
    }

    public unsafe void SetVisibility(bool visible)
    {
        _binding.SetVisibility(_binding.Target, visible ? 1 : 0);
    }

    [DeriveNativeBinding]
    public unsafe struct NativeBinding
    {
        public void* Target;
        public delegate* unmanaged[Cdecl]<void*, long, void> SetPingValue;
        public delegate* unmanaged[Cdecl]<void*, char*, void> SetInfoText;
        public delegate* unmanaged[Cdecl]<void*, void> ShowInfoText;
        public delegate* unmanaged[Cdecl]<void*, void> HideInfoText;
        public delegate* unmanaged[Cdecl]<void*, int, void> SetVisibility;

        /// <summary>
        /// True only when Target and all five function pointers are non-null.
        /// </summary>
        public bool IsValid =>
            Target != null
            && SetPingValue != null
            && SetInfoText != null
            && ShowInfoText != null
            && HideInfoText != null
            && SetVisibility != null;

        public void EnsureValid()
        {
            EnsureValid("NativeBinding");
        }

        /// <summary>
        /// Throws for the first null field in the order Target, SetPingValue, SetInfoText,
        /// ShowInfoText, HideInfoText, SetVisibility, so the binding is refused unless the full
        /// table is present; for example, "NativeBinding.ShowInfoText is null".
        /// </summary>
        public void EnsureValid(string path)
        {
            if (Target == null)
            {
                throw new InvalidOperationException(path + ".Target is null");
            }
            if (SetPingValue == null)
            {
                throw new InvalidOperationException(path + ".SetPingValue is null");
            }
            if (SetInfoText == null)
            {
                throw new InvalidOperationException(path + ".SetInfoText is null");
            }
            if (ShowInfoText == null)
            {
                throw new InvalidOperationException(path + ".ShowInfoText is null");
            }
            if (HideInfoText == null)
            {
                throw new InvalidOperationException(path + ".HideInfoText is null");
            }
            if (SetVisibility == null)
            {
                throw new InvalidOperationException(path + ".SetVisibility is null");
            }
        }
    }
}
