namespace OblivionMp.Sdk.Values;

/// <summary>
/// How a floating 3D marker is drawn. Colors are sRGB and each channel is clamped to the 0-to-1 range.
/// </summary>
public readonly record struct MarkerStyle
{
    /// <summary>
    /// The native default font size.
    /// </summary>
    private const int DefaultFontSize = 26;

    /// <summary>
    /// The native default height of the marker above its socket or its probe fallback.
    /// </summary>
    private const float DefaultOffsetZ = 20f;

    /// <summary>
    /// default(MarkerStyle) skips this constructor and gives all-zero fields. Sanitized then resets
    /// the font size to 26, but OffsetZ stays 0 and the outline color stays fully transparent.
    /// </summary>
    public MarkerStyle()
    {
        MaxWidth = 0f;
        Socket = null;
        OutlineSize = 0;
        FontSize = DefaultFontSize;
        Background = new MarkerColor(0f, 0f, 0f, 0f);
        OffsetZ = DefaultOffsetZ;
        OutlineColor = new MarkerColor(0f, 0f, 0f, 1f);
    }

    /// <summary>
    /// The native marker defaults.
    /// </summary>
    public static MarkerStyle Default => new();

    public int FontSize { get; init; }

    public MarkerColor Background { get; init; }

    /// <summary>
    /// The word wrap width in pixels, or 0 for no wrapping.
    /// </summary>
    public float MaxWidth { get; init; }

    /// <summary>
    /// The height above the socket or probe position, in world units.
    /// </summary>
    public float OffsetZ { get; init; }

    /// <summary>
    /// The socket the marker attaches to, or <see langword="null"/> to use the native probe fallback.
    /// </summary>
    public string? Socket { get; init; }

    /// <summary>
    /// The outline width around the text, in pixels. Zero draws no outline.
    /// </summary>
    public int OutlineSize { get; init; }

    public MarkerColor OutlineColor { get; init; }

    /// <summary>
    /// Applies the documented input fallbacks: a non positive font size, a non positive wrap width, a
    /// non finite offset, a blank socket and a negative outline size are replaced, and colors are
    /// clamped to the 0-to-1 range.
    /// </summary>
    internal MarkerStyle Sanitized() => this with
    {
        FontSize = FontSize >= 1 ? FontSize : DefaultFontSize,
        Background = Clamp(Background),
        MaxWidth = float.IsFinite(MaxWidth) && MaxWidth > 0f ? MaxWidth : 0f,
        OffsetZ = float.IsFinite(OffsetZ) ? OffsetZ : DefaultOffsetZ,
        Socket = string.IsNullOrWhiteSpace(Socket) ? null : Socket,
        OutlineSize = Math.Max(OutlineSize, 0),
        OutlineColor = Clamp(OutlineColor),
    };

    private static MarkerColor Clamp(MarkerColor color) =>
        new(Channel(color.R), Channel(color.G), Channel(color.B), Channel(color.A));

    /// <summary>
    /// NaN is mapped to 0 explicitly because Math.Clamp returns NaN unchanged.
    /// </summary>
    private static float Channel(float value) => float.IsNaN(value) ? 0f : Math.Clamp(value, 0f, 1f);
}
