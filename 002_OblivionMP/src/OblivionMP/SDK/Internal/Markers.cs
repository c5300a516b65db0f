/*
 * Creates and updates text markers attached to character pawns by forwarding to
 * NativeMarkerControl. MarkerColor is split into RGBA components and MarkerStyle is converted to
 * MarkerStyleNative after Sanitized. Creating a marker on a zero pawn yields MarkerHandle.None
 * instead of calling native code, and every other method returns early on a None handle. Callers
 * can therefore pass on the result of a failed creation without checking it.
 */
using System.Numerics;
using OblivionMP.SDK.Api;
using OblivionMP.SDK.Archetypes.Mixins;
using OblivionMP.SDK.Common.Archetypes;
using OblivionMP.SDK.Entities.Player;
using OblivionMP.SDK.Values;
using BraviLor.SDK.Client.Entities;

namespace OblivionMP.SDK.Internal;

internal sealed class Markers : IMarkers, IMarkerApi
{
    public Markers(OblivionMpCSharpMod.NativeMarkerControl native)
    {
        _native = native;
    }

    [Obsolete("Use the archetype overload instead.")]
    public MarkerHandle CreateMarker(ReadyMainCharacter target, string text, MarkerColor color)
        => Create(target.Entity.Pawn, text, color, MarkerStyle.Default);

    public MarkerHandle CreateMarker(MainCharacter target, string text, MarkerColor color)
        => Create(target.Pawn, text, color, MarkerStyle.Default);

    public MarkerHandle CreateMarker(MainCharacter target, string text, MarkerColor color, MarkerStyle style)
        => Create(target.Pawn, text, color, style);

    public MarkerHandle CreateMarker(Npc target, string text, MarkerColor color)
        => Create(target.Pawn, text, color, MarkerStyle.Default);

    public MarkerHandle CreateMarker(Npc target, string text, MarkerColor color, MarkerStyle style)
        => Create(target.Pawn, text, color, style);

    public void SetMarkerStyle(MarkerHandle handle, MarkerStyle style)
    {
        if (handle.IsNone) return;
        // Sanitized before both the conversion and the Socket read, the same as in Create, so
        // native code only ever sees the sanitized values.
        style = style.Sanitized();
        _native.SetMarkerStyle(handle.Value, ToNative(style), style.Socket);
    }

    public void SetMarkerText(MarkerHandle handle, string text, MarkerColor color)
    {
        if (handle.IsNone) return;
        // Color goes over as four separate channels, not as a struct.
        _native.SetMarkerText(handle.Value, text, color.R, color.G, color.B, color.A);
    }

    public void DestroyMarker(MarkerHandle handle)
    {
        if (handle.IsNone) return;
        _native.DestroyMarker(handle.Value);
    }

    public void SetMarkerVisible(MarkerHandle handle, bool visible)
    {
        if (handle.IsNone) return;
        _native.SetMarkerVisible(handle.Value, visible);
    }

    public void SetMarkerOpacity(MarkerHandle handle, float opacity)
    {
        if (handle.IsNone) return;
        _native.SetMarkerOpacity(handle.Value, opacity);
    }

    /// <summary>
    /// A zero pawn short-circuits without touching native code. Otherwise, the handle wraps
    /// whatever value the native CreateMarker returns.
    /// </summary>
    private MarkerHandle Create(IntPtr pawn, string text, MarkerColor color, MarkerStyle style)
    {
        if (pawn == IntPtr.Zero)
            return MarkerHandle.None;

        style = style.Sanitized();
        return new MarkerHandle(_native.CreateMarker(pawn, text, color.R, color.G, color.B, color.A, ToNative(style), style.Socket));
    }

    /// <summary>
    /// Field-by-field copy. ShowWhenOccluded becomes 1 or 0, and Socket is not part of the struct,
    /// so callers pass it as a separate argument.
    /// </summary>
    private static OblivionMpCSharpMod.MarkerStyleNative ToNative(in MarkerStyle style) => new()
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
        ShowWhenOccluded = style.ShowWhenOccluded ? 1 : 0,
    };

    private readonly OblivionMpCSharpMod.NativeMarkerControl _native;
}
