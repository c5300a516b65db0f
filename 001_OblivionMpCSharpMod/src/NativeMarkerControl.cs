using System.Numerics;
using BraviLor.Api.Attributes;
using OblivionMpCSharpMod.Util;
using BraviLor.Api;
using BraviLor.Api.Ogscript.Functions;
using BraviLor.Api.Util.Math.Vector.Splatted;
using BraviLor.Api.Misc;
using static BraviLor.Api.Misc.NativeUtils;


namespace OblivionMpCSharpMod;

internal partial class NativeMarkerControl
{
    [DeriveNativeBinding]
    public unsafe partial struct NativeBinding
    {
        /// <summary>
        /// Creates a marker at the given world position. The bool and the handle come back through
        /// out parameters, so callers should check the bool before using the returned handle.
        /// </summary>
        public delegate*<nint, int, out bool, Vector3, out nint, void> CreateMarker;
        public delegate*<nint, int, nint, void> SetMarkerText;
        public delegate*<nint, int, void> DestroyMarker;
        public delegate*<nint, int, bool, void> SetMarkerVisible;
        public delegate*<nint, int, float, void> SetMarkerOpacity;
        public delegate*<nint, int, byte, void> SetMarkerStyle;
    }
}
