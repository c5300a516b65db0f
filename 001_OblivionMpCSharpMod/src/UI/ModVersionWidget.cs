using OblivionMpCSharpMod.Interop.Systems;
using BraviLor.Api.Attributes;

namespace OblivionMpCSharpMod.UI;

/// <summary>
/// Holds the native callback table for the mod version text.
/// </summary>
internal sealed class ModVersionWidget : INativeBindable<ModVersionWidget.NativeBinding>
{
    private NativeBinding _binding;
    public void BindNative(NativeBinding binding)
    {
        // Throws if Target or SetVersionText is null; the stored binding changes only after both
        // pass.
        binding.EnsureValid();
        _binding = binding;
    }

    [DeriveNativeBinding]
    public unsafe struct NativeBinding
    {
        public void* Target;
        public delegate* unmanaged[Cdecl]<void*, char*, void> SetVersionText;

        public bool IsValid =>
            Target != null
            && SetVersionText != null;

        public void EnsureValid()
        {
            EnsureValid("NativeBinding");
        }

        /// <summary>
        /// Target is checked first, so a table missing both reports Target.
        /// </summary>
        public void EnsureValid(string path)
        {
            if (Target == null)
            {
                throw new InvalidOperationException(path + ".Target is null");
            }
            if (SetVersionText == null)
            {
                throw new InvalidOperationException(path + ".SetVersionText is null");
            }
        }
    }
}
