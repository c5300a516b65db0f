namespace OblivionMp.Sdk.Values;

/// <summary>
/// An sRGB marker color with each channel in the 0-to-1 range. Channels are clamped when a marker is applied.
/// </summary>
public readonly struct MarkerColor
{
    /// <summary>
    /// Channels are stored exactly as given. Out-of-range or NaN values are kept unchanged here.
    /// </summary>
    public MarkerColor(float r, float g, float b, float a = 1f)
    {
        R = r;
        G = g;
        B = b;
        A = a;
    }

    public float R { get; }

    public float G { get; }

    public float B { get; }

    public float A { get; }

    /// <summary>
    /// Opaque white, the marker default.
    /// </summary>
    public static MarkerColor White => new(1f, 1f, 1f, 1f);
}
