using BraviLor.Api.Idents;
using BraviLor.SDK.Client.Relay;
using BraviLor.SDK.Client.Relay.State;

namespace OblivionMpCSharpMod;

/// <summary>
/// The session with the relay: connecting, the area the player's level belongs to, and carrying
/// both across a level reload. An area asked for while not connected is joined once the
/// connection is up.
/// </summary>
internal class ConnectionManager(
    HotSwappableRelayClient relayClient,
    ClientState clientState,
    OblivionMpEventBus eventBus,
    ILogger logger)
{
    /// <summary>The area the player's level belongs to, joined whenever connected.</summary>
    private AreaId? _wantedArea;

    /// <summary>The area a reload must get back into before the restore counts as complete.</summary>
    private AreaId? _restoreArea;

    private bool _cleaningUp;

    public bool IsRunning { get; private set; }

    public void Start()
    {
        IsRunning = true;
        clientState.OnConnected += OnConnected;
        relayClient.Connect();
    }

    public void Stop()
    {
        clientState.OnConnected -= OnConnected;
        relayClient.Disconnect();
        IsRunning = false;
    }

    public void JoinArea(AreaId area)
    {
        _wantedArea = area;
        _cleaningUp = false;
        if (clientState.IsConnected)
        {
            relayClient.JoinArea(area);
        }
    }

    public void LeaveArea()
    {
        _wantedArea = null;
        if (clientState.CurrentAreaId != null)
        {
            relayClient.LeaveArea();
        }
    }

    /// <summary>Whether a session is up, and the area it is in, for the reload hand-off.</summary>
    public (bool WasConnected, AreaId? LastArea) CaptureSession() =>
        (clientState.IsConnected, clientState.CurrentAreaId ?? _wantedArea);

    /// <summary>
    /// After a reload the level is already playing, so no level begin will join the area: the
    /// level is marked as gameplay and the last area joined again.
    /// </summary>
    public void BeginRestoreAfterLoad(bool wasConnected, AreaId? lastArea)
    {
        _restoreArea = wasConnected ? lastArea : null;
        logger.LogInformation("Restoring the session after a reload: connected={Connected}, area={Area}",
            wasConnected, lastArea);
        if (_restoreArea is { } area)
        {
            eventBus.RestoreGameplayLevelAfterReload();
            JoinArea(area);
        }
    }

    public bool IsRestoreAfterLoadComplete() =>
        _restoreArea is not { } area || (clientState.IsConnected && clientState.CurrentAreaId == area);

    /// <summary>The level is about to go: the area is left before its entities are.</summary>
    public void BeginCleanUpBeforeUnload()
    {
        _cleaningUp = true;
        LeaveArea();
    }

    public bool IsCleanUpBeforeUnloadComplete() => !_cleaningUp || clientState.CurrentAreaId == null;

    private void OnConnected(PlayerId player, Friflo.Engine.ECS.Entity entity)
    {
        if (_wantedArea is { } area)
        {
            relayClient.JoinArea(area);
        }
    }
}
