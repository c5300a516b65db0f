using System.Runtime.InteropServices;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Native.Container;
using BraviLor.Native.LowLevel;
using BraviLor.Relay.Common.Oblivion.ECS.Values;

namespace BraviLor.Relay.Common.Oblivion.ECS.Components;

/// <summary>
/// The server's plugins, in load order, so a client can tell whether its forms match the
/// server's.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct LoadOrderComponent : INetworkedComponent
{
    public InlineList<NativeString64, Storage32<NativeString64>> Plugins;

    public readonly int PluginsCount => Plugins.Count;

    public readonly NativeString64 GetPlugins(int index) => Plugins[index];
}
