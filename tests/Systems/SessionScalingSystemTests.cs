/*
 * Tests that a session scaling system writes the game's local player level onto the character this
 * client owns and switches the game's scaling on or off from the session's ScalingComponent. Two
 * stubs stand in for the game: one always reports level 12, and the other stores the last flag it
 * was given. Ownership comes from a ClientOwnershipManager over a ClientState connected as player
 * 1.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using BraviLor.Api.ECS.Worlds;
using BraviLor.Api.Idents;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Api.Multiplayer.ECS.Managers;
using BraviLor.Relay.Common.Oblivion.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Values;
using BraviLor.SDK.Client.Relay.State;
using Friflo.Engine.ECS;
using Friflo.Engine.ECS.Systems;
using OblivionMpCSharpMod.ECS.Systems;

namespace OblivionMpCSharpMod.Tests.Systems;

public unsafe class SessionScalingSystemTests
{
    /// <summary>
    /// Starts at -1, so an assert of 0 proves the system made the call.
    /// </summary>
    private static int _scalingActive = -1;

    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
    private static ushort GetLocalPlayerLevel(void* target) => 12;

    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
    private static void SetScalingActive(void* target, int active) => _scalingActive = active;

    private static Entity AddCharacter(Store world, PlayerId owner, ushort level)
    {
        var character = world.CreateEntity();
        character.Set(new MetadataComponent { Owner = owner });
        character.Set(new MainCharacterComponent { PlayerId = owner });
        character.Set(new LevelComponent { Level = level });
        return character;
    }

    [Fact]
    public void The_local_level_goes_on_the_owned_character_and_the_sessions_policy_to_the_game()
    {
        var world = new Store([]);
        var clientState = new ClientState();
        var system = new SessionScalingSystem(new ClientOwnershipManager(clientState, new NetworkedEntityManager(world)), world);
        world.SystemRoot.Add(system);
        system.BindNative(new() { Target = (void*)1, GetLocalPlayerLevel = &GetLocalPlayerLevel, SetScalingActive = &SetScalingActive });
        // Connecting as player 1 is what makes the character made with PlayerId(1) count as owned
        // here.
        clientState.SetConnected(new PlayerId(1), world.CreateEntity());
        var mine = AddCharacter(world, new PlayerId(1), 1);
        var theirs = AddCharacter(world, new PlayerId(2), 7);

        // No session entity yet: scaling is off.
        world.SystemRoot.Update(new UpdateTick(0.016f));
        Assert.Equal(0, _scalingActive);
        // 12 comes from the game and replaces the 1 the character was made with, while player 2's
        // character keeps its 7.
        Assert.Equal(12, mine.GetComponent<LevelComponent>().Level);
        Assert.Equal(7, theirs.GetComponent<LevelComponent>().Level);

        // A ScalingComponent on any entity takes the place of a session; Scaled sets 1, and
        // changing the same component to Off sets 0 on the next update.
        var session = world.CreateEntity();
        session.Set(new ScalingComponent { Policy = ScalingPolicy.Scaled });
        world.SystemRoot.Update(new UpdateTick(0.016f));
        Assert.Equal(1, _scalingActive);

        session.GetComponent<ScalingComponent>().Policy = ScalingPolicy.Off;
        world.SystemRoot.Update(new UpdateTick(0.016f));
        Assert.Equal(0, _scalingActive);
    }
}
