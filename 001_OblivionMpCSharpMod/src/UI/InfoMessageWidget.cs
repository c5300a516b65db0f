using OblivionMpCSharpMod.Interop.Systems;
using BraviLor.Api.Attributes;

namespace OblivionMpCSharpMod.UI;

/// <summary>
/// Holds the native callback table for the single-line info message used by the disconnect banner.
/// </summary>
internal sealed class InfoMessageWidget : INativeBindable<InfoMessageWidget.NativeBinding>
{
    private NativeBinding _binding;
    public void BindNative(NativeBinding binding)
    {
        // A table with any null member throws here and is never stored.
        binding.EnsureValid();
        _binding = binding;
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
        /// The path prefix lets a caller that nests this table report where the null member sits.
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
