using System;
using System.Runtime.InteropServices;

namespace OblivionMP.SDK.Values;

/// <summary>
/// The visual style of an overhead world marker. <see cref="Default"/> is a 26 pt
/// label on a transparent background, 20 units above the entity's origin, with no outline
/// and hidden while occluded. Out-of-range colors are clamped to 0-1 and non-finite
/// numeric fields fall back to their defaults.
/// </summary>
[StructLayout(LayoutKind.Auto)]
public readonly record struct MarkerStyle
{
    /// <summary>
    /// Also the fallback Sanitized uses for a font size below 1, so 0 or -5 becomes 26.
    /// </summary>
    private const int DefaultFontSize = 26;

    /// <summary>
    /// Also the fallback for a non-finite OffsetZ; finite negative offsets are kept as they are.
    /// </summary>
    private const float DefaultOffsetZ = 20f;

    /// <summary>
    /// Explicit backing fields let the parameterless constructor set defaults that differ from
    /// zero.
    /// </summary>
    private readonly int _fontSize;
    private readonly MarkerColor _background;
    /// <summary>
    /// Zero means no wrapping, and Sanitized turns negative, NaN and infinite widths into 0.
    /// </summary>
    private readonly float _maxWidth;
    private readonly float _offsetZ;
    private readonly string? _socket;
    private readonly int _outlineSize;
    private readonly MarkerColor _outlineColor;
    private readonly bool _showWhenOccluded;

    /// <summary>
    /// Initializes the default style. Prefer <see cref="Default"/> plus <c>with</c>.
    /// </summary>
    public MarkerStyle()
    {
        // Must match the Default documentation, which callers rely on when they use with to change
        // single fields.
        _fontSize = DefaultFontSize;
        _background = new MarkerColor(0f, 0f, 0f, 0f);
        _maxWidth = 0f;
        _offsetZ = DefaultOffsetZ;
        _socket = null;
        _outlineSize = 0;
        _outlineColor = new MarkerColor(0f, 0f, 0f, 1f);
        _showWhenOccluded = false;
    }

    /// <summary>
    /// The default style: 26 pt label, transparent background, 20 units above the
    /// entity's origin, no outline, hidden while occluded.
    /// </summary>
    public static MarkerStyle Default => new();
    
    /// <summary>
    /// The label size in points.
    /// </summary>
    public int FontSize
    {
        get => _fontSize;
        init => _fontSize = value;
    }

    /// <summary>
    /// The background color; alpha <c>0</c> is transparent.
    /// </summary>
    public MarkerColor Background
    {
        get => _background;
        init => _background = value;
    }

    /// <summary>
    /// The wrap width in points; <c>0</c> disables wrapping.
    /// </summary>
    public float MaxWidth
    {
        get => _maxWidth;
        init => _maxWidth = value;
    }

    /// <summary>
    /// The upward distance in game units from the entity origin/socket.
    /// </summary>
    public float OffsetZ
    {
        get => _offsetZ;
        init => _offsetZ = value;
    }

    /// <summary>
    /// Optional static bone name.
    /// </summary>
    public string? Socket
    {
        get => _socket;
        init => _socket = value;
    }

    /// <summary>
    /// The outline thickness in points; <c>0</c> disables the outline.
    /// </summary>
    public int OutlineSize
    {
        get => _outlineSize;
        init => _outlineSize = value;
    }

    /// <summary>
    /// The outline color.
    /// </summary>
    public MarkerColor OutlineColor
    {
        get => _outlineColor;
        init => _outlineColor = value;
    }

    /// <summary>
    /// When <see langword="true"/>, the marker stays visible when the entity is occluded.
    /// </summary>
    public bool ShowWhenOccluded
    {
        get => _showWhenOccluded;
        init => _showWhenOccluded = value;
    }

    /// <summary>
    /// Returns a copy whose channels are clamped to <c>[0, 1]</c>, whose invalid numeric
    /// fields fall back to their defaults and whose blank socket is cleared.
    /// </summary>
    internal MarkerStyle Sanitized()
    {
        // Each field is corrected on its own and the rest are kept, so a style that is already
        // valid comes back unchanged.
        return this with
        {
            FontSize = FontSize >= 1 ? FontSize : DefaultFontSize,
            Background = Clamp(Background),
            MaxWidth = float.IsFinite(MaxWidth) && MaxWidth > 0f ? MaxWidth : 0f,
            OffsetZ = float.IsFinite(OffsetZ) ? OffsetZ : DefaultOffsetZ,
            Socket = string.IsNullOrWhiteSpace(Socket) ? null : Socket,
            OutlineSize = Math.Max(OutlineSize, 0),
            OutlineColor = Clamp(OutlineColor),
        };
    }

    /// <summary>
    /// Alpha is clamped too, so an alpha of 2 becomes fully opaque rather than being rejected.
    /// </summary>
    private static MarkerColor Clamp(MarkerColor color) => new(
        Channel(color.R),
        Channel(color.G),
        Channel(color.B),
        Channel(color.A));

    /// <summary>
    /// Math.Clamp passes NaN through, so NaN is mapped to 0 first; for example 1.5 becomes 1, -0.2
    /// becomes 0 and NaN becomes 0.
    /// </summary>
    private static float Channel(float value) =>
        float.IsNaN(value) ? 0f : Math.Clamp(value, 0f, 1f);
}
