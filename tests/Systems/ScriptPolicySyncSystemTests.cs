/*
 * Tests that a script policy system hands the game, on each update, the full list of policy
 * overrides for entities with a non-zero local ref. The SetOverrides stub replaces its recorded
 * list on each call and counts the calls.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using BraviLor.Api.ECS.Worlds;
using BraviLor.Relay.Common.Oblivion.ECS.Components;
using Friflo.Engine.ECS.Systems;
using Microsoft.Extensions.Logging.Abstractions;
using OblivionMpCSharpMod.ECS.Components;
using OblivionMpCSharpMod.ECS.Systems;
using OblivionMpCSharpMod.ECS.Values;

namespace OblivionMpCSharpMod.Tests.Systems;

public unsafe class ScriptPolicySyncSystemTests
{
    private static readonly List<(uint RefId, byte Policy)> Sent = [];
    private static int _calls;

    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
    private static void SetOverrides(void* target, ScriptPolicyOverride* overrides, int count)
    {
        // Each call starts the list afresh, so Sent only ever holds the last set handed over.
        _calls++;
        Sent.Clear();
        for (var i = 0; i < count; i++)
            Sent.Add((overrides[i].RefId, overrides[i].Policy));
    }

    [Fact]
    public void Each_update_hands_the_game_the_whole_set_of_overrides_for_refs_that_exist_here()
    {
        var world = new Store([]);
        var system = new ScriptPolicySyncSystem(NullLogger.Instance);
        world.SystemRoot.Add(system);
        system.BindNative(new() { Target = (void*)1, SetOverrides = &SetOverrides });

        var door = world.CreateEntity();
        door.Set(new LocalRefIdComponent { RefId = 0x10 });
        door.Set(new ScriptPolicyComponent { Policy = 2 });
        var notSpawnedHere = world.CreateEntity();
        // The ref id stays 0, so this policy must be left out.
        notSpawnedHere.Set(new LocalRefIdComponent());
        notSpawnedHere.Set(new ScriptPolicyComponent { Policy = 1 });
        // A ref without a ScriptPolicyComponent has no override to send.
        var noOverride = world.CreateEntity();
        noOverride.Set(new LocalRefIdComponent { RefId = 0x20 });
        // Calls made while setting up are not counted.
        _calls = 0;

        world.SystemRoot.Update(new UpdateTick(0.016f));
        Assert.Equal([(0x10u, (byte)2)], Sent);

        // Once the ref is gone here, the next set leaves its override out.
        door.GetComponent<LocalRefIdComponent>().RefId = 0;
        world.SystemRoot.Update(new UpdateTick(0.016f));
        Assert.Empty(Sent);
        // Two calls: the empty set is still handed over, so the game also drops the override it
        // had before.
        Assert.Equal(2, _calls);
    }
}
