/*
 * Drives the ping indicator. Ping updates from the relay client are queued onto the receive
 * system's scheduler and applied there, while connect and disconnect events show or hide the
 * widget directly. OnScopeStart subscribes the three handlers and Dispose removes them.
 */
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
    /// <summary>
    /// These are stored in fields because the static scheduled lambda reaches them through self,
    /// and primary constructor parameters are not members it can access that way.
    /// </summary>
    private readonly PingIndicatorWidget _pingWidget = pingWidget;
    private readonly ClientState _clientState = clientState;

    public void OnScopeStart()
    {
        relayClient.OnPingUpdated += OnPingUpdated;
        _clientState.OnConnected += OnConnected;
        _clientState.OnDisconnected += OnDisconnected;
    }

    public void Dispose()
    {
        relayClient.OnPingUpdated -= OnPingUpdated;
        _clientState.OnConnected -= OnConnected;
        _clientState.OnDisconnected -= OnDisconnected;
    }

    private void OnPingUpdated(int pingMs)
    {
        // The lambda is static and receives this and the ping as explicit state, so nothing is
        // captured.
        receiveSystem.Scheduler.Schedule(static (_, self, ping) =>
        {
            self._pingWidget.SetPingValue(ping);
            // A ping update shows the widget only while connected, so one arriving after a
            // disconnect leaves it hidden.
            self._pingWidget.SetVisibility(self._clientState.IsConnected);
        }, this, pingMs);
    }

    private void OnConnected(PlayerId playerId, Entity playerEntity)
    {
        _pingWidget.SetVisibility(true);
    }

    private void OnDisconnected(PlayerId playerId, Entity? playerEntity, DisconnectedReason reason)
    {
        // Disconnect hides the indicator; the next connect shows it.
        _pingWidget.SetVisibility(false);
    }
}
