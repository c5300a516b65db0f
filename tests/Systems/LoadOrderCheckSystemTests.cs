using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using BraviLor.Api.ECS.Worlds;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Native.Container;
using BraviLor.Relay.Common.Oblivion.ECS.Components;
using Friflo.Engine.ECS.Systems;
using Microsoft.Extensions.Logging.Abstractions;
using OblivionMpCSharpMod.ECS.Systems;
using OblivionMpCSharpMod.Resources;

namespace OblivionMpCSharpMod.Tests.Systems;

public unsafe class LoadOrderCheckSystemTests : IDisposable
{
    /// <summary>
    /// Static and shared by both tests, so each clears it before Run.
    /// </summary>
    private static readonly List<(string Text, MessagePosition Position)> Shown = [];
    /// <summary>
    /// A fresh temporary folder for each test instance, removed with its contents by Dispose.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory().FullName;

    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
    private static void ShowMessage(void* target, char* message, MessagePosition position, float seconds)
        => Shown.Add((new string(message), position));

    public void Dispose() => Directory.Delete(_folder, true);

    /// <summary>Runs the system as the synchronizer builds it over a session carrying the server's plugins.</summary>
    private void Run(string localPlugins, params string[] serverPlugins)
    {
        var world = new Store([]);
        var eventBus = new OblivionMpEventBus();
        var hud = new NativeHudControl();
        hud.BindNative(new() { Target = (void*)1, ShowMessage = &ShowMessage });
        var pluginsFile = Path.Combine(_folder, "Plugins.txt");
        File.WriteAllText(pluginsFile, localPlugins);
        // PluginsFile points the system at the file just written.
        world.SystemRoot.Add(new LoadOrderCheckSystem(eventBus, hud, NullLogger.Instance) { PluginsFile = pluginsFile });

        var loadOrder = new LoadOrderComponent();
        foreach (var plugin in serverPlugins)
            loadOrder.Plugins.Add(plugin);
        var session = world.CreateEntity();
        session.Set(new MetadataComponent());
        session.Set(loadOrder);

        // The begin-play event comes before the updates.
        eventBus.TryInvokeBeginPlayGameplayLevel(new NativeString256("Tamriel"));
        world.SystemRoot.Update(new UpdateTick(0.016f));
        // Two updates, so "once" means the warning does not return on the second.
        world.SystemRoot.Update(new UpdateTick(0.016f));
    }

    [Fact]
    public void A_different_plugin_order_shows_the_warning_once()
    {
        Shown.Clear();
        // The local second plugin, Theirs.esp, differs from the server's Mine.esp.
        Run("*Oblivion.esm\n*Theirs.esp\n", "Oblivion.esm", "Mine.esp");
        Assert.Equal([(BuiltinTexts.PluginOrderDiffers, MessagePosition.TopLeft)], Shown);
    }

    [Fact]
    public void A_local_order_that_starts_with_the_servers_shows_nothing()
    {
        Shown.Clear();
        // The comment line, the blank line and a lower-case oblivion.esm still match the server's
        // order, and Extra.esp after them raises no warning.
        Run("; comment\n*oblivion.esm\n\n*Mine.esp\nExtra.esp\n", "Oblivion.esm", "Mine.esp");
        Assert.Empty(Shown);
    }
}
