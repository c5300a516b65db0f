using System.Runtime.InteropServices;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Values;

namespace BraviLor.Relay.Common.Oblivion.ECS.Components;

/// <summary>
/// How a character looks, applied to its actor in every game.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct AppearanceComponent : INetworkedComponent
{
    /// <summary>The mapped fields a mod may set through the API, by their index in this struct.</summary>
    public static class Fields
    {
        public const int Sex = 0;
    }

    public CharacterSex Sex;
}
