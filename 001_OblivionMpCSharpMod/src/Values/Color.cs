/*
 * Immutable RGBA value whose alpha defaults to 1, fully opaque; Deconstruct lets callers unpack
 * all four channels, alpha included, in one statement.
 */
using System.Drawing;

namespace OblivionMpCSharpMod.Values;

public readonly record struct Color
{
    public Color(
        float R,
        float G,
        float B,
        float A = 1f
    )
    {
        this.R = R;
        this.G = G;
        this.B = B;
        this.A = A;
    }
    
    public float R { get; init; }
    public float G { get; init; }
    public float B { get; init; }
    public float A { get; init; }

    public void Deconstruct(out float R, out float G, out float B, out float A)
    {
        R = this.R;
        G = this.G;
        B = this.B;
        A = this.A;
    }
}
