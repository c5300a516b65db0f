using System.Runtime.InteropServices;
using BraviLor.Api.Multiplayer.ECS.Components;

namespace BraviLor.Relay.Common.Oblivion.ECS.Components;

/// <summary>
/// How many items a placed reference stands for, such as a dropped stack of arrows.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct StackCountComponent(int count) : INetworkedComponent
{
    public int Count = count;
}
