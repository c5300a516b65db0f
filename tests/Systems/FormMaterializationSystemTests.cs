/*
 * Drives AlchemyFormMaterializationSystem through a begin, per-form callback and end sequence
 * standing for the game. OnForm marks forms with no local id as in progress and queues them, and
 * EndUpdate reports back through the system's own SetFormId entry with ids from 0xFF000010 upward.
 * Nothing runs before a gameplay level starts, and only the form without an id gets one.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using BraviLor.Api.ECS.Worlds;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Native.Container;
using BraviLor.Relay.Common.Oblivion.ECS.Components;
using DryIoc;
using Friflo.Engine.ECS;
using Friflo.Engine.ECS.Systems;
using Microsoft.Extensions.Logging.Abstractions;
using OblivionMpCSharpMod.ECS.Components;
using OblivionMpCSharpMod.ECS.Systems;

namespace OblivionMpCSharpMod.Tests.Systems;

public unsafe class FormMaterializationSystemTests
{
    private static readonly List<RawEntity> Requested = [];
    /// <summary>
    /// Taken from GetManagedBinding after binding; EndUpdate calls through it, so it has to be set
    /// before the first update.
    /// </summary>
    private static delegate* unmanaged[Cdecl]<RawEntity, uint, void> _setFormId;
    /// <summary>
    /// Counts BeginUpdate calls, the measure of whether the system ran.
    /// </summary>
    private static int _updates;

    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
    private static void BeginUpdate(void* target) => _updates++;

    /// <summary>Stands for the game: a form not made here yet is asked for once.</summary>
    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
    private static void OnForm(void* target, MetadataComponent* meta, LocalDynamicFormComponent* local,
        AlchemyFormComponent* form, RawEntity entity)
    {
        // A form that has an id or is already requested is skipped, so each form is requested at
        // most once.
        if (local->FormId != 0 || local->IsMaterializationInProgress)
            return;
        local->IsMaterializationInProgress = true;
        Requested.Add(entity);
    }

    /// <summary>The game made the forms it was asked for and reports their ids through the mod's entry.</summary>
    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
    private static void EndUpdate(void* target)
    {
        for (var i = 0; i < Requested.Count; i++)
            _setFormId(Requested[i], 0xFF000010u + (uint)i);
        // Clearing leaves no pending request for the next update.
        Requested.Clear();
    }

    [Fact]
    public void A_form_from_another_player_gets_the_id_the_game_reports_once_it_is_made()
    {
        var world = new Store([]);
        // The store is registered in the shared container before the system is constructed.
        DI.Instance.Init();
        DI.Instance.Container.RegisterInstance(world);
        var eventBus = new OblivionMpEventBus();
        var system = new AlchemyFormMaterializationSystem(eventBus, NullLogger.Instance);
        world.SystemRoot.Add(system);
        system.BindNative(new() { Target = (void*)1, BeginUpdate = &BeginUpdate, Callback = &OnForm, EndUpdate = &EndUpdate });
        _setFormId = system.GetManagedBinding().SetFormId;

        var potion = world.CreateEntity();
        potion.Set(new MetadataComponent());
        potion.Set(new LocalDynamicFormComponent(0));
        potion.Set(new AlchemyFormComponent { Name = "Brew" });
        var madeHere = world.CreateEntity();
        madeHere.Set(new MetadataComponent());
        madeHere.Set(new LocalDynamicFormComponent(0xFF000001));
        madeHere.Set(new AlchemyFormComponent());
        // Reset so the count covers only the updates below.
        _updates = 0;

        // Forms are made only in a gameplay level.
        world.SystemRoot.Update(new UpdateTick(0.016f));
        // BeginUpdate was not called at all.
        Assert.Equal(0, _updates);

        // The begin-play event, with a level name, lets the later updates run.
        eventBus.TryInvokeBeginPlayGameplayLevel(new NativeString256("Tamriel"));
        world.SystemRoot.Update(new UpdateTick(0.016f));
        world.SystemRoot.Update(new UpdateTick(0.016f));

        // Two updates after the event give two BeginUpdate calls.
        Assert.Equal(2, _updates);
        // The potion was requested in the first of them and got the first id.
        Assert.Equal(0xFF000010u, potion.GetComponent<LocalDynamicFormComponent>().FormId);
        // It already had 0xFF000001, so OnForm skipped it.
        Assert.Equal(0xFF000001u, madeHere.GetComponent<LocalDynamicFormComponent>().FormId);
    }
}
