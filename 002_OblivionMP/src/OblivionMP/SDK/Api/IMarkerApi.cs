/*
 * Declares marker operations keyed by a MarkerHandle: a create call attached to a character
 * returns the handle, and the text, visibility, opacity and destroy calls all take it back.
 */
using OblivionMP.SDK.Entities.Player;
using OblivionMP.SDK.Common.Archetypes;
using OblivionMP.SDK.Values;

namespace OblivionMP.SDK.Api;
#pragma warning disable CS0618 // Legacy SDK contracts intentionally retain obsolete methods.


[Obsolete("Use IMarkers instead.")]
public interface IMarkerApi
{
    /// <summary>
    /// Flagged in favour of the MainCharacter overload below, which takes the same text and color.
    /// </summary>
    [Obsolete("Use CreateMarker(MainCharacter, string, MarkerColor) instead.")]
    MarkerHandle CreateMarker(ReadyMainCharacter target, string text, MarkerColor color);
    MarkerHandle CreateMarker(MainCharacter target, string text, MarkerColor color);
    void SetMarkerText(MarkerHandle handle, string text, MarkerColor color);
    void DestroyMarker(MarkerHandle handle);
    void SetMarkerVisible(MarkerHandle handle, bool visible);
    void SetMarkerOpacity(MarkerHandle handle, float opacity);
}
