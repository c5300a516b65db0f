// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using BraviLor.Api.Idents;
using BraviLor.Api.Multiplayer.Common;
using BraviLor.Api.Multiplayer.Protocol;
using Friflo.Engine.ECS;

namespace BraviLor.SDK.Client.Relay.State;

/// <summary>
/// What this client knows of its session: whether it is connected and as whom, the area it is in,
/// who else is there and which cells it has active. The relay client reports each change through
/// the Set methods, which update the state first and then raise the matching event, so handlers
/// read the new state.
/// </summary>
public class ClientState
{
    private readonly HashSet<PlayerId> _areaPlayers = [];
    private readonly HashSet<CellId> _activeCells = [];
    private Entity? _playerEntity;

    public event Action<PlayerId, Entity>? OnConnected;
    public event Action<PlayerId, Entity?, DisconnectedReason>? OnDisconnected;
    public event Action<AreaId, Entity>? OnJoinedArea;
    public event Action<AreaId, Entity>? OnLeftArea;
    public event Action<PlayerId, AreaId, OtherPlayerInsideAreaReason>? OnOtherPlayerInsideArea;
    public event Action<PlayerId, AreaId, OtherPlayerOutsideAreaReason>? OnOtherPlayerOutsideArea;

    /// <summary>Null while not connected.</summary>
    public PlayerId? LocalPlayerId { get; private set; }

    public bool IsConnected => LocalPlayerId != null;

    /// <summary>Null while in no area.</summary>
    public AreaId? CurrentAreaId { get; private set; }

    /// <summary>The entity holding the current area's shared state; null while in no area.</summary>
    public Entity? CurrentAreaEntity { get; private set; }

    /// <summary>The players in the current area, the local player included.</summary>
    public IReadOnlySet<PlayerId> AreaPlayers => _areaPlayers;

    /// <summary>The cells the server counts as active for this client.</summary>
    public IReadOnlySet<CellId> ActiveCells => _activeCells;

    /// <summary>The relay accepted this client as <paramref name="playerId"/>, whose entity is <paramref name="playerEntity"/>.</summary>
    public void SetConnected(PlayerId playerId, Entity playerEntity)
    {
        LocalPlayerId = playerId;
        _playerEntity = playerEntity;
        OnConnected?.Invoke(playerId, playerEntity);
    }

    /// <summary>
    /// The connection ended. An area still joined is left first, so its handlers run while the
    /// player is known. The player's entity is passed on only while it still exists.
    /// </summary>
    public void SetDisconnected(DisconnectedReason reason)
    {
        if (CurrentAreaId != null)
            SetLeftArea();

        var playerId = LocalPlayerId ?? PlayerId.Invalid;
        var playerEntity = _playerEntity is { IsNull: false } entity ? entity : (Entity?)null;
        LocalPlayerId = null;
        _playerEntity = null;
        OnDisconnected?.Invoke(playerId, playerEntity, reason);
    }

    /// <summary>The local player joined <paramref name="area"/>; the others there follow through <see cref="SetOtherPlayerInsideArea"/>.</summary>
    public void SetJoinedArea(AreaId area, Entity areaEntity)
    {
        CurrentAreaId = area;
        CurrentAreaEntity = areaEntity;
        _areaPlayers.Clear();
        if (LocalPlayerId is { } local)
            _areaPlayers.Add(local);
        OnJoinedArea?.Invoke(area, areaEntity);
    }

    /// <summary>
    /// The local player left the current area. The other players there are reported outside first,
    /// so whoever lists them can let them go; the active cells belonged to the area and are dropped.
    /// </summary>
    public void SetLeftArea()
    {
        if (CurrentAreaId is not { } area)
            return;

        foreach (var player in _areaPlayers.ToArray())
        {
            if (player != LocalPlayerId)
                SetOtherPlayerOutsideArea(player, OtherPlayerOutsideAreaReason.LocalPlayerLeft);
        }

        var areaEntity = CurrentAreaEntity ?? default;
        _areaPlayers.Clear();
        _activeCells.Clear();
        CurrentAreaId = null;
        CurrentAreaEntity = null;
        OnLeftArea?.Invoke(area, areaEntity);
    }

    public void SetOtherPlayerInsideArea(PlayerId player, OtherPlayerInsideAreaReason reason)
    {
        if (CurrentAreaId is not { } area || !_areaPlayers.Add(player))
            return;
        OnOtherPlayerInsideArea?.Invoke(player, area, reason);
    }

    public void SetOtherPlayerOutsideArea(PlayerId player, OtherPlayerOutsideAreaReason reason)
    {
        if (CurrentAreaId is not { } area || !_areaPlayers.Remove(player))
            return;
        OnOtherPlayerOutsideArea?.Invoke(player, area, reason);
    }

    /// <summary>Replaces the active cells with those the server now counts as active.</summary>
    public void SetActiveCells(IEnumerable<CellId> cells)
    {
        _activeCells.Clear();
        _activeCells.UnionWith(cells);
    }
}
