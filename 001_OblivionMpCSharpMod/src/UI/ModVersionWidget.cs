using System.Reflection;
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
        // The version does not change while the mod runs, so it is shown once, as soon as the game
        // hands over the widget.
        SetVersionText(Version);
    }

    /// <summary>
    /// The version the build stamped into the mod's assembly.
    /// </summary>
    private static string Version =>
        typeof(ModVersionWidget).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()!.InformationalVersion;

    /// <summary>
    /// A pinned string ends in a null char, so the game reads it as a terminated UTF-16 string and
    /// may not keep the pointer past the call.
    /// </summary>
    private unsafe void SetVersionText(string text)
    {
        fixed (char* chars = text)
        {
            _binding.SetVersionText(_binding.Target, chars);
        }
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
