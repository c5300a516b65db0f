using OblivionMP.SDK.Common.Archetypes;
using OblivionMP.SDK.Values;

namespace OblivionMP.SDK;

/// <summary>
/// Thin forwarding SDK services onto the host-app DI container, so mods reach the
/// same instances as everything else without mod-side factories or caching.
/// </summary>
public interface IMarkers
{
    /// <summary>
    /// Overloads without a style leave the style to the implementation. Change it later with
    /// SetMarkerStyle.
    /// </summary>
    MarkerHandle CreateMarker(MainCharacter target, string text, MarkerColor color);
    MarkerHandle CreateMarker(MainCharacter target, string text, MarkerColor color, MarkerStyle style);
    MarkerHandle CreateMarker(Npc target, string text, MarkerColor color);
    MarkerHandle CreateMarker(Npc target, string text, MarkerColor color, MarkerStyle style);
    /// <summary>
    /// Every operation after creation takes the MarkerHandle returned by CreateMarker.
    /// </summary>
    void SetMarkerStyle(MarkerHandle handle, MarkerStyle style);
    void SetMarkerText(MarkerHandle handle, string text, MarkerColor color);
    /// <summary>
    /// After this call, the handle should not be passed to the other marker methods.
    /// </summary>
    void DestroyMarker(MarkerHandle handle);
    void SetMarkerVisible(MarkerHandle handle, bool visible);
    void SetMarkerOpacity(MarkerHandle handle, float opacity);
}
