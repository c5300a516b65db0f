using System.Runtime.InteropServices;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Values;

namespace BraviLor.Relay.Common.Oblivion.ECS.Components;

/// <summary>
/// The state of the path points linked to a reference, which a script can switch and every game
/// must path by alike.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct LinkedPathPointsComponent : INetworkedComponent
{
    public LinkedPathPoints State;
}
