using OblivionMp.Sdk.Common.Archetypes;
using OblivionMp.Sdk.Values;

namespace OblivionMp.Sdk;

/// <summary>
/// Every marker operation after creation identifies the marker by the MarkerHandle returned from
/// CreateMarker.
/// </summary>
public interface IMarkers
{
    MarkerHandle CreateMarker(MainCharacter target, string text, MarkerColor color);
    MarkerHandle CreateMarker(MainCharacter target, string text, MarkerColor color, MarkerStyle style);
    MarkerHandle CreateMarker(Npc target, string text, MarkerColor color);
    MarkerHandle CreateMarker(Npc target, string text, MarkerColor color, MarkerStyle style);
    void SetMarkerStyle(MarkerHandle handle, MarkerStyle style);
    void SetMarkerText(MarkerHandle handle, string text, MarkerColor color);
    void DestroyMarker(MarkerHandle handle);
    void SetMarkerVisible(MarkerHandle handle, bool visible);
    void SetMarkerOpacity(MarkerHandle handle, float opacity);
}
