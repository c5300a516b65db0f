using System.Runtime.InteropServices;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Values;

namespace BraviLor.Relay.Common.Oblivion.ECS.Components;

/// <summary>
/// The AI package an actor is running in the simulating client's game, by the number of its
/// intent, so the others see how far it got.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct AiStateComponent : INetworkedComponent
{
    public ushort Seq;
    public AiPackageType PackageType;
}
