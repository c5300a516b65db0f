using System.Runtime.InteropServices;

namespace OblivionMpCSharpMod;

/// <summary>
/// A marker's style as the game reads it: colors split into float channels in the 0-to-1 range,
/// sizes in points. The attachment socket is a string, so it travels beside this struct.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct MarkerStyleNative
{
    public int FontSize;
    public float BackgroundR;
    public float BackgroundG;
    public float BackgroundB;
    public float BackgroundA;

    /// <summary>Zero means no wrapping.</summary>
    public float MaxWidth;

    /// <summary>Height above the attachment point, in game units.</summary>
    public float OffsetZ;

    /// <summary>Zero draws no outline.</summary>
    public int OutlineSize;
    public float OutlineR;
    public float OutlineG;
    public float OutlineB;
    public float OutlineA;

    /// <summary>Non-zero keeps the marker visible while its pawn is occluded.</summary>
    public int ShowWhenOccluded;
}
