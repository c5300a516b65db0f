using System.Runtime.InteropServices;

namespace OblivionMP.SDK.Values;

/// <summary>
/// An RGBA color with channels in <c>[0, 1]</c>, used by overhead world markers.
/// </summary>
[StructLayout(LayoutKind.Auto)]
public readonly struct MarkerColor
{
    /// <summary>
    /// Initializes a color from its channels.
    /// </summary>
    /// <param name="r">The red channel (<c>0..1</c>).</param>
    /// <param name="g">The green channel (<c>0..1</c>).</param>
    /// <param name="b">The blue channel (<c>0..1</c>).</param>
    /// <param name="a">The alpha channel (<c>0..1</c>).</param>
    public MarkerColor(float r, float g, float b, float a = 1f)
    {
        // Channels are stored as given, with no clamping; values outside 0..1 or NaN stay until a
        // MarkerStyle is sanitized.
        R = r;
        G = g;
        B = b;
        A = a;
    }

    /// <summary>
    /// The red channel.
    /// </summary>
    public float R { get; }

    /// <summary>
    /// The green channel.
    /// </summary>
    public float G { get; }

    /// <summary>
    /// The blue channel.
    /// </summary>
    public float B { get; }

    /// <summary>
    /// The alpha channel.
    /// </summary>
    public float A { get; }

    /// <summary>
    /// Opaque white.
    /// </summary>
    public static MarkerColor White => new(1f, 1f, 1f);
}
