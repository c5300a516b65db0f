using OblivionMpCSharpMod.Save;
using OblivionMpCSharpMod.ECS.Entities;
using OblivionMpCSharpMod.GameEvents;
using OblivionMpCSharpMod.State;
using Friflo.Engine.ECS.Systems;
using Microsoft.Extensions.Logging;
using BraviLor.SDK.Client.Relay.State;
using BraviLor.Api.Multiplayer.ECS.Registry;
using BraviLor.Api.Mapping.Events;

namespace OblivionMpCSharpMod.ECS.Systems;

/// <summary>
/// Binds the active <see cref="MainCharacterEntity"/> to the local player actor once both the networked character and the local
/// UE character are available.
/// </summary>
internal partial class BindLocalMainCharacterSystem : BaseSystem
{
    private readonly ClientState _clientState;
    private readonly OblivionMpEntityActorState _entityActorState;
    private readonly OblivionMpPlayerState _playerState;
    private readonly OblivionMpEventBus _eventBus;
    private readonly ApiMaskHelper _apiMask;
    private readonly ILogger _logger;

    public BindLocalMainCharacterSystem(ClientState clientState, OblivionMpEntityActorState entityActorState,
                                        OblivionMpPlayerState playerState, OblivionMpEventBus eventBus,
                                        INetworkedComponentRegistry netComponentRegistry,
                                        BraviLor.Api.Mapping.Events.IMappedEventManager eventManager,
                                        ILogger logger)
    {
        _clientState = clientState;
        _entityActorState = entityActorState;
        _playerState = playerState;
        _eventBus = eventBus;
        _apiMask = new ApiMaskHelper(netComponentRegistry);
        _logger = logger;

        eventManager.RegisterEcsEventHandler<GameLoadedEvent>(_ => {
            _pendingGameLoad = true;
        });
    }

    private bool _pendingGameLoad;

    /// <summary>
    /// Binding waits until a gameplay level, the local player entity, the current area and the
    /// local main character all exist.
    /// </summary>
    protected override void OnUpdateGroup()
    {
        if (!_eventBus.IsGameplayLevel) {
            return;
        }

        if (!_playerState.LocalPlayerEntity.HasValue) {
            return;
        }

        if (!_clientState.CurrentAreaId.HasValue) {
            return;
        }

        if (_playerState.LocalMainCharacter is not { } localMainCharacter) {
            return;
        }

        // Until a pawn is attached, each update polls for the local player pawn, and binding
        // happens only once it is non-zero.
        if (!localMainCharacter.HasPawn) {
            var localPawn = _entityActorState.GetLocalPlayerPawn();
            if (localPawn != IntPtr.Zero) {
                Bind(localMainCharacter, localPawn);
            }

            // Reporting is postponed to a later update after Bind, so it only happens once the
            // character already has a pawn.
            return;
        }

        // Runs on every update once the pawn is bound, not just once.
        ReportApplied(localMainCharacter);
    }

    /// <summary>
    /// The game is told which entity the pawn stands for, and the entity records the pawn and its
    /// ref id, the same pair SyncLocalMainCharacterEntitySystem keeps current afterwards.
    /// </summary>
    private void Bind(MainCharacterEntity localMainCharacter, nint localPawn)
    {
        var refId = _entityActorState.GetLocalPlayerRefId();
        _entityActorState.SetEntityActor(localMainCharacter.Entity, localPawn, refId, false);
        localMainCharacter.SetPawn(localPawn, refId);
        _logger.LogInformation("Bound the local main character to pawn {Pawn:X} (ref id {RefId:X})", localPawn, refId);
    }

    /// <summary>
    /// A loaded game replaces the character's state in the game wholesale. Once the pawn is bound,
    /// every networked component of the character is marked, so the next send reports the state
    /// the game applied, including values equal to those sent before the load.
    /// </summary>
    private void ReportApplied(MainCharacterEntity localMainCharacter)
    {
        if (!_pendingGameLoad) {
            return;
        }

        _pendingGameLoad = false;
        _apiMask.MarkFromApi(localMainCharacter.Entity, NetworkedComponentMask.All);
        _logger.LogDebug("Reported the loaded game's state of the local main character");
    }
}
