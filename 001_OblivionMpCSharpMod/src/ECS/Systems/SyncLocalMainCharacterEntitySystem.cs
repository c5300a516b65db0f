/*
 * Keeps the local main character's record in step with the pawn the game reports for the local
 * player. It waits until there is gameplay, a local player entity, a current area and a local main
 * character. Then it compares the game's pawn with the stored one. On a change, it clears or sets
 * the actor mapping on the main character's entity and stores the new pawn and ref id.
 */
using Friflo.Engine.ECS;
using Friflo.Engine.ECS.Systems;
using OblivionMpCSharpMod.Logging;
using OblivionMpCSharpMod.State;
using BraviLor.SDK.Client.Relay.State;
using Microsoft.Extensions.Logging;

namespace OblivionMpCSharpMod.ECS.Systems;

internal class SyncLocalMainCharacterEntitySystem(
    ClientState clientState,
    OblivionMpEntityActorState entityActorState,
    OblivionMpPlayerState playerState,
    OblivionMpEventBus eventBus,
    ILogger logger) : BaseSystem
{
    private ClientState _clientState = clientState;
    private OblivionMpEntityActorState _entityActorState = entityActorState;
    private OblivionMpPlayerState _playerState = playerState;
    private OblivionMpEventBus _eventBus = eventBus;
    private ILogger _logger = logger;

    protected override void OnUpdateGroup()
    {
        if (!_eventBus.IsGameplayLevel) return;
        
        // Do nothing until the player is created
        if (_playerState.LocalPlayerEntity is { } localPlayer == false) return;

        if (_clientState.CurrentAreaId is { } areaId == false) return;

        if (_playerState.LocalMainCharacter is { } localMainCharacter == false) return;

        // If the local player pawn changed, reflect that to the local main entity
        var pawn = _entityActorState.GetLocalPlayerPawn();
        if (pawn != localMainCharacter.Pawn)
        {
            OblivionMpCSharpMod.Logging.Logging.LogInformation($"Syncing local main character pawn. Area: {areaId}, Pawn: {pawn}, MainEntityPawn: {localMainCharacter.Pawn}");

            uint refId;
            // A zero pawn means the local player has none. Ref id 0 is stored with it and the
            // entity's actor mapping is cleared.
            if (pawn == nint.Zero)
            {
                refId = 0;
                _entityActorState.ClearEntityActor(localMainCharacter.Entity);
            }
            else
            {
                refId = _entityActorState.GetLocalPlayerRefId();
                _entityActorState.SetEntityActor(localMainCharacter.Entity, pawn, refId, false);
            }
            
            _logger.LogDebug("Syncing main entity: pawn = {Pawn:X} refId = {RefId:X}", pawn, refId);

            // The new values are stored last, so the next update compares against the new pawn and
            // does not repeat the sync.
            localMainCharacter.SetPawn(pawn, refId);
        }
    }
}
