using System.Runtime.InteropServices;
using BraviLor.Api.Multiplayer.ECS.Components;

namespace BraviLor.Relay.Common.Oblivion.ECS.Components;

/// <summary>
/// An area's game clock. The server keeps it, since every game in the area must show the same
/// time and a save load would otherwise bring its own.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct TimeComponent : INetworkedComponent
{
    public float GameHour;
    public float GameDaysPassed;

    /// <summary>Game time per real time, as the game's time scale.</summary>
    public float TimeScale;
}
