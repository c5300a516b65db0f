using System.Runtime.InteropServices;
using BraviLor.Api.Multiplayer.ECS.Components;

namespace BraviLor.Relay.Common.Oblivion.ECS.Components;

/// <summary>
/// The session's difficulty, the game's slider value, so every game fights at the same one.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct DifficultyComponent : INetworkedComponent
{
    public float Difficulty;
}
