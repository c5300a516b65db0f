using BraviLor.Api.Attributes;

namespace OblivionMpCSharpMod;

/// <summary>
/// The game's sleep and wait menu, as far as the mod steers it.
/// </summary>
internal partial class NativeSleepWaitControl : INativeBindable<NativeSleepWaitControl.NativeBinding>
{
    [DeriveNativeBinding]
    public unsafe partial struct NativeBinding
    {
        public void* Target;

        /// <summary>
        /// (target, hidden): non-zero keeps the game from showing its wait menu.
        /// </summary>
        public delegate* unmanaged[Cdecl]<void*, int, void> SetHideWaitMenu;
    }

    private NativeBinding _binding;

    /// <summary>
    /// Checked before it is stored, so a rejected binding keeps the previous one.
    /// </summary>
    public void BindNative(NativeBinding binding)
    {
        binding.EnsureValid();
        _binding = binding;
    }

    public unsafe void SetHideWaitMenu(bool hidden)
    {
        _binding.SetHideWaitMenu(_binding.Target, hidden ? 1 : 0);
    }
}
