using BraviLor.Api.ECS.Worlds;
using BraviLor.Api.Idents;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Components;
using BraviLor.SDK.Client.Relay.State;
using Friflo.Engine.ECS;
using OblivionMpCSharpMod.ECS.Entities;

namespace OblivionMpCSharpMod.State;

/// <summary>
/// Finds the players' entities by player id: each player's own entity and its main character.
/// Nothing is cached, so a lookup always sees the entities as they are now.
/// </summary>
internal class OblivionMpPlayerState
{
    readonly ClientState _state;
    readonly ComponentIndex<PlayerScopeComponent, PlayerId> _players;
    readonly ComponentIndex<MainCharacterComponent, PlayerId> _mainCharacters;

    public OblivionMpPlayerState(ClientState state, Store world)
    {
        _state = state;
        _players = world.ComponentIndex<PlayerScopeComponent, PlayerId>();
        _mainCharacters = world.ComponentIndex<MainCharacterComponent, PlayerId>();
    }

    /// <summary>
    /// Null while not connected.
    /// </summary>
    public PlayerId? LocalPlayerId => _state.LocalPlayerId;

    /// <summary>
    /// Null while not connected or until the local player's entity exists.
    /// </summary>
    public PlayerEntity? LocalPlayerEntity => LocalPlayerId is { } id ? GetPlayerById(id) : null;

    /// <summary>
    /// Null while not connected or until the local player's main character exists.
    /// </summary>
    public MainCharacterEntity? LocalMainCharacter => LocalPlayerId is { } id ? GetMainCharacterById(id) : null;

    public PlayerEntity? GetPlayerById(PlayerId playerId)
    {
        var entities = _players[playerId];
        return entities.Count > 0 ? new PlayerEntity(entities[0]) : null;
    }

    public MainCharacterEntity? GetMainCharacterById(PlayerId playerId)
    {
        var entities = _mainCharacters[playerId];
        return entities.Count > 0 ? new MainCharacterEntity(entities[0]) : null;
    }
}
