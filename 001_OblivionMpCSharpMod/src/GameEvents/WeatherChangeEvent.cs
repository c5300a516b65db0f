using System.ComponentModel;
using BraviLor.Api.Idents;
using BraviLor.Api.Interop.Registry;
using BraviLor.Api.Mapping.Tags;
using BraviLor.Relay.Common.Oblivion;

namespace OblivionMpCSharpMod.GameEvents;

/// <summary>
/// Weather is per-area on the server, a clientside script starting a weather or a save load
/// replaces it, we answer both.
/// </summary>
[InteropType]
[EditorBrowsable(EditorBrowsableState.Never)]
public partial struct WeatherChangeEvent : IAlwaysPropagatesToEcsOnly
{
    public AreaId AreaId;
    public FormId WeatherFormId;
    /// <summary>
    /// Transition progress between the previous and this weather, sent so clients join a transition
    /// midway.
    /// </summary>
    public float TransitionRatio;

    public WeatherChangeEvent(AreaId areaId, FormId weatherFormId, float transitionRatio)
    {
        AreaId = areaId;
        WeatherFormId = weatherFormId;
        TransitionRatio = transitionRatio;
    }
}
