/*
 * Checks that OblivionMpPlayerState finds player entities and main-character entities in a Friflo
 * store by PlayerId, and finds the local ones only through the session that ClientState holds. The
 * test builds two players by hand, connects as the first, checks each lookup, and then
 * disconnects.
 */
using BraviLor.Api.ECS.Components;
using BraviLor.Api.ECS.Worlds;
using BraviLor.Api.Idents;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Api.Multiplayer.Protocol;
using BraviLor.Relay.Common.Oblivion.ECS.Components;
using BraviLor.SDK.Client.Relay.State;
using Friflo.Engine.ECS;
using OblivionMpCSharpMod.State;

namespace OblivionMpCSharpMod.Tests.State;

public class OblivionMpPlayerStateTests
{
    /// <summary>
    /// Builds the two entities the lookups read: a player entity with scope and nickname, and a
    /// separate character entity tied to the same id only by MainCharacterComponent, with a mapping
    /// of 0.
    /// </summary>
    private static Entity AddPlayer(Store world, PlayerId id, string nickname, out Entity mainCharacter)
    {
        var player = world.CreateEntity();
        player.Set(new PlayerScopeComponent { PlayerId = id });
        player.Set(new NicknameComponent { Nickname = nickname });
        mainCharacter = world.CreateEntity();
        mainCharacter.Set(new MainCharacterComponent { PlayerId = id });
        mainCharacter.Set(new MappingComponent<nint>(0));
        return player;
    }

    [Fact]
    public void Players_and_main_characters_are_found_by_player_id_and_the_local_ones_by_the_session()
    {
        var world = new Store([]);
        var clientState = new ClientState();
        var state = new OblivionMpPlayerState(clientState, world);
        var local = AddPlayer(world, new PlayerId(1), "Ayla", out var localCharacter);
        AddPlayer(world, new PlayerId(2), "Brynn", out var otherCharacter);

        // Nothing is local before the relay accepts this client.
        Assert.Null(state.LocalPlayerId);
        Assert.Null(state.LocalPlayerEntity);
        Assert.Null(state.LocalMainCharacter);

        // No call on the state itself follows, so its Local properties answer from ClientState as
        // it stands when they are read.
        clientState.SetConnected(new PlayerId(1), local);
        Assert.Equal(new PlayerId(1), state.LocalPlayerId);
        Assert.Equal(local, state.LocalPlayerEntity?.Entity);
        Assert.Equal(localCharacter, state.LocalMainCharacter?.Entity);

        Assert.Equal("Brynn", state.GetPlayerById(new PlayerId(2))?.GetNickname().Nickname.ToManaged());
        Assert.Equal(otherCharacter, state.GetMainCharacterById(new PlayerId(2))?.Entity);
        // Id 3 was never added, so both lookups return null rather than throwing.
        Assert.Null(state.GetPlayerById(new PlayerId(3)));
        Assert.Null(state.GetMainCharacterById(new PlayerId(3)));

        // After the disconnect only LocalMainCharacter is checked.
        clientState.SetDisconnected(DisconnectedReason.Timeout);
        Assert.Null(state.LocalMainCharacter);
    }
}
