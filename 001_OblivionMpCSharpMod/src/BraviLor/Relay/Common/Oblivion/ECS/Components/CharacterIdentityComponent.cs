using System.Runtime.InteropServices;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Native.Container;

namespace BraviLor.Relay.Common.Oblivion.ECS.Components;

/// <summary>
/// Who a character is: the name the game shows for it, and the race, class and birthsign the
/// player chose.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct CharacterIdentityComponent : INetworkedComponent
{
    public NativeString64 Name;
    public FormId Race;
    public FormId Class;
    public FormId Birthsign;
}
