using System.Numerics;
using BraviLor.Api.Attributes;


namespace OblivionMpCSharpMod;

internal partial class NativeMarkerControl : INativeBindable<NativeMarkerControl.NativeBinding>
{
    /// <summary>
    /// Markers are named by the handle the game returns from CreateMarker, zero meaning none.
    /// Strings are null-terminated UTF-16, valid only during the call; a null socket leaves the
    /// attachment point to the game.
    /// </summary>
    [DeriveNativeBinding]
    public unsafe partial struct NativeBinding
    {
        public void* Target;

        /// <summary>
        /// (target, pawn, text, r, g, b, a, style, socket): the handle of the new marker over the
        /// pawn, or zero when the game could not create one.
        /// </summary>
        public delegate* unmanaged[Cdecl]<void*, nint, char*, float, float, float, float, MarkerStyleNative*, char*, ulong> CreateMarker;
        public delegate* unmanaged[Cdecl]<void*, ulong, char*, float, float, float, float, void> SetMarkerText;
        public delegate* unmanaged[Cdecl]<void*, ulong, void> DestroyMarker;
        public delegate* unmanaged[Cdecl]<void*, ulong, int, void> SetMarkerVisible;
        public delegate* unmanaged[Cdecl]<void*, ulong, float, void> SetMarkerOpacity;
        public delegate* unmanaged[Cdecl]<void*, ulong, MarkerStyleNative*, char*, void> SetMarkerStyle;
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

    public unsafe ulong CreateMarker(nint pawn, string text, float r, float g, float b, float a,
        MarkerStyleNative style, string? socket)
    {
        fixed (char* textChars = text)
        fixed (char* socketChars = socket)
        {
            return _binding.CreateMarker(_binding.Target, pawn, textChars, r, g, b, a, &style, socketChars);
        }
    }

    public unsafe void SetMarkerText(ulong marker, string text, float r, float g, float b, float a)
    {
        fixed (char* textChars = text)
        {
            _binding.SetMarkerText(_binding.Target, marker, textChars, r, g, b, a);
        }
    }

    public unsafe void SetMarkerStyle(ulong marker, MarkerStyleNative style, string? socket)
    {
        fixed (char* socketChars = socket)
        {
            _binding.SetMarkerStyle(_binding.Target, marker, &style, socketChars);
        }
    }

    public unsafe void DestroyMarker(ulong marker)
    {
        _binding.DestroyMarker(_binding.Target, marker);
    }

    public unsafe void SetMarkerVisible(ulong marker, bool visible)
    {
        _binding.SetMarkerVisible(_binding.Target, marker, visible ? 1 : 0);
    }

    public unsafe void SetMarkerOpacity(ulong marker, float opacity)
    {
        _binding.SetMarkerOpacity(_binding.Target, marker, opacity);
    }
}
