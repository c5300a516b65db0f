using OblivionMp.Sdk.Api;
using OblivionMp.Sdk.Archetypes.Mixins;
using OblivionMp.Sdk.Common.Archetypes;
using OblivionMp.Sdk.Entities.Player;
using OblivionMp.Sdk.Values;
using OblivionMpCSharpMod;

namespace OblivionMp.Sdk.Internal;

/// <summary>
/// Floating 3D marker creation over the in-process native marker system. All state lives in the
/// native owner singleton, so this wrapper carries no handle-to-id mapping of its own.
/// </summary>
internal sealed class Markers(NativeMarkerControl native) : IMarkers, IMarkerApi
{
    private readonly NativeMarkerControl _native = native;

    /// <summary>
    /// The ReadyMainCharacter overload resolves the pawn through target.Entity. All overloads use
    /// MarkerStyle.Default when no style is given.
    /// </summary>
    [Obsolete("Use the archetype overload instead.")]
    public MarkerHandle CreateMarker(ReadyMainCharacter target, string text, MarkerColor color) =>
        Create(target.Entity.Pawn, text, color, MarkerStyle.Default);

    public MarkerHandle CreateMarker(MainCharacter target, string text, MarkerColor color) =>
        Create(target.Pawn, text, color, MarkerStyle.Default);

    public MarkerHandle CreateMarker(MainCharacter target, string text, MarkerColor color, MarkerStyle style) =>
        Create(target.Pawn, text, color, style);

    public MarkerHandle CreateMarker(Npc target, string text, MarkerColor color) =>
        Create(target.Pawn, text, color, MarkerStyle.Default);

    public MarkerHandle CreateMarker(Npc target, string text, MarkerColor color, MarkerStyle style) =>
        Create(target.Pawn, text, color, style);

    /// <summary>
    /// The style is sanitized before conversion. Socket is passed as a separate argument because
    /// MarkerStyleNative has no socket field.
    /// </summary>
    public void SetMarkerStyle(MarkerHandle handle, MarkerStyle style)
    {
        // Every public method returns early on None without calling native code, which matches the
        // MarkerHandle contract.
        if (handle.IsNone)
        {
            return;
        }

        style = style.Sanitized();
        _native.SetMarkerStyle(handle.Value, ToNative(in style), style.Socket);
    }

    public void SetMarkerText(MarkerHandle handle, string text, MarkerColor color)
    {
        if (handle.IsNone)
        {
            return;
        }

        _native.SetMarkerText(handle.Value, text, color.R, color.G, color.B, color.A);
    }

    public void DestroyMarker(MarkerHandle handle)
    {
        if (handle.IsNone)
        {
            return;
        }

        _native.DestroyMarker(handle.Value);
    }

    public void SetMarkerVisible(MarkerHandle handle, bool visible)
    {
        if (handle.IsNone)
        {
            return;
        }

        _native.SetMarkerVisible(handle.Value, visible);
    }

    public void SetMarkerOpacity(MarkerHandle handle, float opacity)
    {
        if (handle.IsNone)
        {
            return;
        }

        _native.SetMarkerOpacity(handle.Value, opacity);
    }

    /// <summary>
    /// A zero pawn returns None without calling native code. Because every other method ignores
    /// None, callers can use the result without checking it.
    /// </summary>
    private MarkerHandle Create(nint pawn, string text, MarkerColor color, MarkerStyle style)
    {
        if (pawn == nint.Zero)
        {
            return MarkerHandle.None;
        }

        style = style.Sanitized();
        // Only the style is sanitized here. The text color channels are passed through exactly as
        // given.
        var handle = _native.CreateMarker(pawn, text, color.R, color.G, color.B, color.A, ToNative(in style), style.Socket);

        return new MarkerHandle(handle);
    }

    /// <summary>
    /// Both colors are split into separate float channels for the native struct. Socket is passed
    /// beside the struct, not inside it.
    /// </summary>
    private static MarkerStyleNative ToNative(in MarkerStyle style) => new()
    {
        FontSize = style.FontSize,
        BackgroundR = style.Background.R,
        BackgroundG = style.Background.G,
        BackgroundB = style.Background.B,
        BackgroundA = style.Background.A,
        MaxWidth = style.MaxWidth,
        OffsetZ = style.OffsetZ,
        OutlineSize = style.OutlineSize,
        OutlineR = style.OutlineColor.R,
        OutlineG = style.OutlineColor.G,
        OutlineB = style.OutlineColor.B,
        OutlineA = style.OutlineColor.A,
    };
}
