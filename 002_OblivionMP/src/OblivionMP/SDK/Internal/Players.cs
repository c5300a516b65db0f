/*
 * Resolves the local player, the local main character and the main characters in the current area.
 * It looks up entities keyed by the local player id from OblivionMpPlayerState or the current area
 * id from ClientState. Each property is recomputed on every read.
 */
using OblivionMpCSharpMod.State;
using OblivionMP.SDK.Common.Archetypes;
using BraviLor.Api.Idents;
using BraviLor.SDK.Client.Entities;
using BraviLor.SDK.Client.Relay.State;

namespace OblivionMP.SDK.Internal;

internal class Players : IPlayers
{
    public Players(IEntities entities, OblivionMpPlayerState state, ClientState clientState)
    {
        _entities = entities;
        _state = state;
        _clientState = clientState;
    }
    
    public BraviLor.SDK.Archetypes.Core.Player? LocalPlayer
        => _state.LocalPlayerId is { } playerId && _entities.TryLookup<BraviLor.SDK.Archetypes.Core.Player, PlayerId>(playerId, out var player)
            ? player
            : null;

    public MainCharacter? LocalMainCharacter
        => _state.LocalPlayerId is { } playerId && _entities.TryLookup<MainCharacter, PlayerId>(playerId, out var character)
            ? character
            : null;
    
    public ScopedQuery<MainCharacter> AreaPlayers
        => _clientState.CurrentAreaId is { } areaId
        && _entities.TryLookup<BraviLor.SDK.Archetypes.Core.Area, AreaId>(areaId, out var area)
            ? _entities
                .Query<MainCharacter>()
                .InScope(area)
            : default;

    private readonly IEntities _entities;
    private readonly OblivionMpPlayerState _state;
    private readonly ClientState _clientState;
}
