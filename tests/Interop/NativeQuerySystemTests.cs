/*
 * Checks that the vitals sync system passes the native callback pointers to the components stored
 * for each matching entity, and only after the event bus has reported the start of a gameplay
 * level. A static unmanaged callback stands in for the game's function. It counts its calls and
 * records the target pointer in static fields that the test reads back. It also writes into the
 * vitals component, so the test can see whether the write landed in the store.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using BraviLor.Api.ECS.Components;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Native.Container;
using BraviLor.Relay.Common.Oblivion.ECS.Components;
using Friflo.Engine.ECS;
using Friflo.Engine.ECS.Systems;
using Microsoft.Extensions.Logging.Abstractions;
using OblivionMpCSharpMod.ECS.Systems;

namespace OblivionMpCSharpMod.Tests.Interop;

public unsafe class NativeQuerySystemTests
{
    /// <summary>
    /// Static because an UnmanagedCallersOnly method must be static and cannot capture locals. It
    /// is reset just before the first update.
    /// </summary>
    private static int _calls;
    private static nint _lastTarget;

    /// <summary>Stands for the game's sync function: it reads the component in place and writes back.</summary>
    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
    private static void OnVitals(void* target, MetadataComponent* meta, MappingComponent<nint>* mapping,
        VitalsComponent* vitals, RawEntity entity)
    {
        _calls++;
        _lastTarget = (nint)target;
        // With mapping 100 and Hp 5 this gives 105. The assertion finds that value on the entity
        // only if the pointer addressed the stored component itself.
        vitals->Hp = mapping->GameObject + vitals->Hp;
    }

    [Fact]
    public void Each_gameplay_frame_hands_the_game_every_matching_component_in_place()
    {
        var store = new EntityStore();
        var root = new SystemRoot(store);
        var eventBus = new OblivionMpEventBus();
        var system = new VitalsSyncSystem(eventBus, NullLogger.Instance);
        root.Add(system);
        system.BindNative(new() { Target = (void*)0x1234, Callback = &OnVitals });

        var entity = store.CreateEntity();
        var meta = new MetadataComponent();
        var mapping = new MappingComponent<nint>(100);
        var vitals = new VitalsComponent { Hp = 5 };
        entity.AddComponent(ref meta);
        entity.AddComponent(ref mapping);
        entity.AddComponent(ref vitals);
        // This entity has no MappingComponent, so a query that needs all three components skips
        // it. The expected single call depends on that.
        var withoutMapping = store.CreateEntity();
        withoutMapping.AddComponent(ref meta);
        withoutMapping.AddComponent(ref vitals);
        _calls = 0;

        // No level has begun yet, so this update must not reach the callback.
        root.Update(new UpdateTick(0.016f));
        Assert.Equal(0, _calls);

        eventBus.TryInvokeBeginPlayGameplayLevel(new NativeString256("Tamriel"));
        root.Update(new UpdateTick(0.016f));

        Assert.Equal(1, _calls);
        Assert.Equal(0x1234, _lastTarget);
        // 100 + 5, written through the pointer the callback received.
        Assert.Equal(105f, entity.GetComponent<VitalsComponent>().Hp);
    }
}
