using Friflo.Engine.ECS;
using BraviLor.Api.DI;
using BraviLor.Api.Idents;
using BraviLor.Api.Multiplayer.Client;
using BraviLor.Api.Multiplayer.ECS.Systems;
using BraviLor.Api.Multiplayer.Protocol;
using BraviLor.SDK.Client.Relay.State;

namespace OblivionMpCSharpMod.UI;

internal sealed class PingWidgetUpdater(
    IRelayClient relayClient,
    ReceiveSystem receiveSystem,
    ClientState clientState,
    PingIndicatorWidget pingWidget
) : IHostedService, IDisposable
{
    private readonly PingIndicatorWidget _pingWidget = pingWidget;

    public void OnScopeStart()
    {
        relayClient.OnPingUpdated += OnPingUpdated;
        clientState.OnConnected += OnConnected;
        clientState.OnDisconnected += OnDisconnected;
    }

    public void Dispose()
    {
        relayClient.OnPingUpdated -= OnPingUpdated;
        clientState.OnConnected -= OnConnected;
        clientState.OnDisconnected -= OnDisconnected;
    }

    private void OnPingUpdated(int pingMs)
    {
        // Ping updates are marshalled onto the receive system's scheduler; the static lambda
        // receives this and the ping as arguments, so nothing is captured.
        receiveSystem.Scheduler.Schedule(static (_, self, ping) =>
        {
            self._pingWidget.SetPingValue(ping);
            // Each ping update shows the widget again, so one arriving after a disconnect can make
            // it visible.
            self._pingWidget.SetVisibility(true);
        }, this, pingMs);
    }

    private void OnConnected(PlayerId playerId, Entity playerEntity)
    {
        _pingWidget.SetVisibility(true);
    }

    private void OnDisconnected(PlayerId playerId, Entity? playerEntity, DisconnectedReason reason)
    {
        // Disconnect hides the indicator; the next connect or ping update shows it.
        _pingWidget.SetVisibility(false);
    }
}
