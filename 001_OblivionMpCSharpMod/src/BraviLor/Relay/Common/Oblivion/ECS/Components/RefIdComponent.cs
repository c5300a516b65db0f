using System.Runtime.InteropServices;
using BraviLor.Api.Multiplayer.ECS.Components;

namespace BraviLor.Relay.Common.Oblivion.ECS.Components;

/// <summary>
/// The reference the entity stands for, by the server's id: a reference from the load order keeps
/// its own id, one the server made up has an id <see cref="OblivionRefIds.IsServerAssigned"/>
/// tells apart; 0 is none.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct RefIdComponent : INetworkedComponent
{
    public uint RefId;
}
