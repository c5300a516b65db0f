using System.Runtime.InteropServices;
using BraviLor.Api.Multiplayer.ECS.Components;

namespace BraviLor.Relay.Common.Oblivion.ECS.Components;

/// <summary>
/// An area's weather. The server keeps it, so every game in the area shows the same sky.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct WeatherComponent : INetworkedComponent
{
    public FormId WeatherFormId;

    /// <summary>How far the change to this weather has got, so a game joining midway blends from there.</summary>
    public float TransitionRatio;
}
