/*
 * Turns connection events from ClientState into the info message widget: a disconnect sets the
 * widget's text from the reason and shows it, and a connect hides it. OnScopeStart subscribes both
 * handlers and Dispose removes them, so the widget is only driven between those two calls.
 */
using Friflo.Engine.ECS;
using Microsoft.Extensions.Logging;
using OblivionMpCSharpMod.Resources;
using BraviLor.Api.DI;
using BraviLor.Api.Idents;
using BraviLor.Api.Multiplayer.Protocol;
using BraviLor.SDK.Client.Relay.State;

namespace OblivionMpCSharpMod.UI;

/// <summary>
/// Shows a message when the local player disconnects from the server and hides it again once connected.
/// </summary>
internal sealed class DisconnectBannerCoordinator(
    ClientState clientState,
    InfoMessageWidget infoMessageWidget,
    ILogger<DisconnectBannerCoordinator> logger
) : IHostedService, IDisposable
{
    public void OnScopeStart()
    {
        clientState.OnConnected += OnConnected;
        clientState.OnDisconnected += OnDisconnected;
    }

    public void Dispose()
    {
        clientState.OnConnected -= OnConnected;
        clientState.OnDisconnected -= OnDisconnected;
    }

    private void OnConnected(PlayerId playerId, Entity playerEntity)
    {
        infoMessageWidget.SetVisibility(false);
    }

    private void OnDisconnected(PlayerId playerId, Entity? playerEntity, DisconnectedReason reason)
    {
        // The text is set before the widget is shown, so the banner comes up with the new reason's
        // message already in place.
        infoMessageWidget.SetText(DescribeReason(reason));
        infoMessageWidget.SetVisibility(true);
    }

    private string DescribeReason(DisconnectedReason reason)
    {
        // Protocol, mod and timeout failures share the generic disconnected text, and each other
        // listed reason has its own text. Any value not listed, including one cast from an unknown
        // number, logs a warning and falls back to the generic text.
        switch (reason)
        {
            case DisconnectedReason.ProtocolMismatch:
            case DisconnectedReason.ModsMismatch:
            case DisconnectedReason.Timeout:
                return BuiltinTexts.Disconnected;
            case DisconnectedReason.IncompatibleVersion:
                return BuiltinTexts.IncompatibleVersion;
            case DisconnectedReason.RejectedByServer:
                return BuiltinTexts.ConnectionRejectedByServer;
            case DisconnectedReason.AlreadyConnected:
                return BuiltinTexts.AlreadyConnected;
            case DisconnectedReason.ServerFull:
                return BuiltinTexts.ServerFull;
            case DisconnectedReason.Kicked:
                return BuiltinTexts.Kicked;
            case DisconnectedReason.Banned:
                return BuiltinTexts.Banned;
            case DisconnectedReason.ServerBanned:
                return BuiltinTexts.ServerBanned;
            default:
                logger.LogWarning("No banner text for disconnect reason {Reason}", reason);
                return BuiltinTexts.Disconnected;
        }
    }
}
