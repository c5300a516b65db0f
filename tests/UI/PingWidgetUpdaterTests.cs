/*
 * Tests that a ping widget updater shows the indicator while connected and hides it on disconnect.
 * It applies a measured ping only on the next world update. Relay raises OnPingUpdated as a
 * network thread would. The updater takes the measurement and applies it through the ReceiveSystem
 * that the SystemRoot runs. The stubs keep the last ping and visibility in static fields.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using BraviLor.Api.Idents;
using BraviLor.Api.Multiplayer.Client;
using BraviLor.Api.Multiplayer.ECS.Systems;
using BraviLor.Api.Multiplayer.Protocol;
using BraviLor.SDK.Client.Relay.State;
using Friflo.Engine.ECS;
using Friflo.Engine.ECS.Systems;
using Microsoft.Extensions.Logging.Abstractions;
using OblivionMpCSharpMod.UI;

namespace OblivionMpCSharpMod.Tests.UI;

public unsafe class PingWidgetUpdaterTests
{
    private static long _ping;
    private static int _visible;

    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
    private static void SetPingValue(void* target, long ping) => _ping = ping;

    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
    private static void SetVisibility(void* target, int visible) => _visible = visible;

    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
    private static void Unused(void* target) { }

    /// <summary>The relay measuring its round trip.</summary>
    private sealed class Relay : IRelayClient
    {
        public event Action<int>? OnPingUpdated;

        /// <summary>
        /// This is a separate instance that no system in the test runs.
        /// </summary>
        public BraviLor.Api.Async.Scheduler Scheduler { get; } = new(NullLogger.Instance);

        public PlayerId? PlayerId => null;

        public ReadOnlyMemory<CellId>? RequestedActiveCells => null;


        public void RequestSetActiveCells(IEnumerable<CellId> cells) { }

        /// <summary>
        /// Raises the ping event directly, standing in for a measurement from the network.
        /// </summary>
        public void Measure(int pingMs) => OnPingUpdated?.Invoke(pingMs);
    }

    [Fact]
    public void A_measured_ping_reaches_the_widget_in_the_next_update_and_a_disconnect_hides_it()
    {
        var store = new EntityStore();
        var root = new SystemRoot(store);
        var receive = new ReceiveSystem(NullLogger.Instance);
        root.Add(receive);
        var relay = new Relay();
        var clientState = new ClientState();
        var widget = new PingIndicatorWidget();
        widget.BindNative(new()
        {
            Target = (void*)1, SetPingValue = &SetPingValue, SetVisibility = &SetVisibility,
            SetInfoText = (delegate* unmanaged[Cdecl]<void*, char*, void>)(delegate* unmanaged[Cdecl]<void*, void>)&Unused,
            ShowInfoText = &Unused, HideInfoText = &Unused,
        });
        var updater = new PingWidgetUpdater(relay, receive, clientState, widget);
        // OnScopeStart must run before the connect for visibility to follow the state.
        updater.OnScopeStart();

        clientState.SetConnected(new PlayerId(1), store.CreateEntity());
        Assert.Equal(1, _visible);
        clientState.SetDisconnected(DisconnectedReason.Timeout);
        Assert.Equal(0, _visible);

        // The ping arrives on the network thread and is applied on the world's update; one arriving
        // after the disconnect leaves the indicator hidden.
        _ping = 0;
        relay.Measure(42);
        // The ping is not applied in the same call it arrives on.
        Assert.Equal(0, _ping);
        root.Update(new UpdateTick(0.016f));
        // The update applies 42 but leaves the indicator hidden, since the client is still
        // disconnected.
        Assert.Equal((42L, 0), (_ping, _visible));

        updater.Dispose();
        relay.Measure(7);
        root.Update(new UpdateTick(0.016f));
        // Still 42: after Dispose, the ping of 7 never reaches the widget.
        Assert.Equal(42L, _ping);
    }
}
