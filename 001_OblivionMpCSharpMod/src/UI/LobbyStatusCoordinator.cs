/*
 * Keeps the lobby status widget in step with area membership: ClientState area events update the
 * connected count, header text, visibility and the list of nicknames. Nicknames come from player
 * entities in OblivionMpPlayerState. A player whose entity or name cannot be found is left out of
 * the list but is still counted. OnScopeStart subscribes the four handlers and Dispose removes
 * them.
 */
using System.Diagnostics.CodeAnalysis;
using Friflo.Engine.ECS;
using Microsoft.Extensions.Logging;
using OblivionMpCSharpMod.ECS.Entities;
using OblivionMpCSharpMod.Resources;
using OblivionMpCSharpMod.State;
using BraviLor.Api.DI;
using BraviLor.Api.Idents;
using BraviLor.Api.Multiplayer.Common;
using BraviLor.SDK.Client.Relay.State;

namespace OblivionMpCSharpMod.UI;

/// <summary>
/// Drives the lobby status widget from ClientState events: joining, leaving and other players entering or
/// leaving an area.
/// </summary>
internal sealed class LobbyStatusCoordinator(
    ClientState clientState,
    OblivionMpPlayerState playerState,
    LobbyStatusWidget lobbyWidget,
    ILogger<LobbyStatusCoordinator> logger
) : IHostedService, IDisposable
{
    public void OnScopeStart()
    {
        clientState.OnJoinedArea += OnJoinedArea;
        clientState.OnLeftArea += OnLeftArea;
        clientState.OnOtherPlayerInsideArea += OnOtherPlayerInsideArea;
        clientState.OnOtherPlayerOutsideArea += OnOtherPlayerOutsideArea;
    }

    public void Dispose()
    {
        clientState.OnJoinedArea -= OnJoinedArea;
        clientState.OnLeftArea -= OnLeftArea;
        clientState.OnOtherPlayerInsideArea -= OnOtherPlayerInsideArea;
        clientState.OnOtherPlayerOutsideArea -= OnOtherPlayerOutsideArea;
    }

    private void OnJoinedArea(AreaId area, Entity areaEntity)
    {
        // Joining sets the text and count before showing the widget, then adds the local player's
        // own name. If LocalPlayerId is unset or the name can't be resolved, only a warning is
        // logged.
        lobbyWidget.SetConnectedText(BuiltinTexts.Connected);
        UpdateCount();
        lobbyWidget.SetVisibility(true);

        if (clientState.LocalPlayerId != null && ResolveName(clientState.LocalPlayerId.Value, out var nickname))
        {
            lobbyWidget.AddPlayer(nickname);
            return;
        }

        logger.LogWarning("Local player entity not found when joining area {AreaId}, cannot add to status widget", area);
    }

    private void OnLeftArea(AreaId area, Entity areaEntity)
    {
        // The name is removed only when it resolves. Either way, the count is then refreshed and
        // the widget hidden.
        if (clientState.LocalPlayerId != null && ResolveName(clientState.LocalPlayerId.Value, out var nickname))
        {
            lobbyWidget.RemovePlayer(nickname);
        }

        UpdateCount();
        lobbyWidget.SetVisibility(false);
    }

    private void OnOtherPlayerInsideArea(PlayerId playerId, AreaId area, OtherPlayerInsideAreaReason reason)
    {
        // The count comes from ClientState.AreaPlayers rather than the name list, so a player
        // whose name fails to resolve still counts.
        UpdateCount();
        if (ResolveName(playerId, out var nickname))
        {
            lobbyWidget.AddPlayer(nickname);
            return;
        }

        logger.LogWarning("Player entity for player {PlayerId} not found when they entered area {AreaId}, cannot add to status widget",
            playerId, area);
    }

    private void OnOtherPlayerOutsideArea(PlayerId playerId, AreaId area, OtherPlayerOutsideAreaReason reason)
    {
        if (ResolveName(playerId, out var nickname))
        {
            lobbyWidget.RemovePlayer(nickname);
        }

        UpdateCount();
    }

    private bool ResolveName(PlayerId playerId, [NotNullWhen(true)] out string? nickname)
    {
        var playerEntity = playerState.GetPlayerById(playerId);
        // A missing entity, a null managed nickname, or one that is empty or only whitespace all
        // count as unresolved. For example, a nickname of "  " returns false with nickname null.
        if (playerEntity.HasValue && playerEntity.Value.GetNickname().Nickname.ToManaged() is { } resolvedName && !string.IsNullOrWhiteSpace(resolvedName))
        {
            nickname = resolvedName;
            return true;
        }

        nickname = null;
        return false;
    }

    private void UpdateCount()
    {
        lobbyWidget.SetConnectedCount(clientState.AreaPlayers.Count);
    }
}
