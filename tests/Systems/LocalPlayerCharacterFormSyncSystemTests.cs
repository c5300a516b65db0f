/*
 * Runs LocalPlayerCharacterAlchemyFormSyncSystem, which asks the game for the local player's
 * potions and turns them into networked alchemy form entities. ReadPotions fills an entry list and
 * a shared effect list, each entry naming its slice by start and count. The test connects as
 * player 1 with a mapped main character, checks that nothing is read outside a gameplay level,
 * then reads twice and looks results up by local form id through a component index.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using BraviLor.Api.ECS.Components;
using BraviLor.Api.ECS.Worlds;
using BraviLor.Api.Idents;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Native.Container;
using BraviLor.Relay.Common.Oblivion.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Values;
using BraviLor.SDK.Client.Relay.State;
using Friflo.Engine.ECS.Systems;
using Microsoft.Extensions.Logging.Abstractions;
using OblivionMpCSharpMod.ECS.Components;
using OblivionMpCSharpMod.ECS.Registry;
using OblivionMpCSharpMod.ECS.Systems;
using OblivionMpCSharpMod.ECS.Values;
using OblivionMpCSharpMod.State;

namespace OblivionMpCSharpMod.Tests.Systems;

public unsafe class LocalPlayerCharacterFormSyncSystemTests
{
    /// <summary>
    /// Counts ReadPotions calls.
    /// </summary>
    private static int _reads;

    /// <summary>
    /// Stands for the game: the local player holds two brewed potions and one that was materialized
    /// from another player's form, each with its slice of the shared effect list.
    /// </summary>
    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
    private static void ReadPotions(void* target, NativeList<LocalAlchemyFormEntry>* entries,
        NativeList<MagicEffectEntry>* effects)
    {
        _reads++;
        // All three effects share one list, and entries point into it by index.
        effects->Add(new MagicEffectEntry { EffectCode = 1, Magnitude = 10 });
        effects->Add(new MagicEffectEntry { EffectCode = 2, Magnitude = 20 });
        effects->Add(new MagicEffectEntry { EffectCode = 3, Magnitude = 30 });
        entries->Add(new LocalAlchemyFormEntry
            { LocalFormId = 0xFF000001, EffectStart = 0, EffectCount = 2, Value = 40, Weight = 0.5f, Name = "Brew" });
        // Tonic takes effect 2 alone, magnitude 30.
        entries->Add(new LocalAlchemyFormEntry { LocalFormId = 0xFF000002, EffectStart = 2, EffectCount = 1, Name = "Tonic" });
        // Takes no effects, and its id matches the entity created before the updates.
        entries->Add(new LocalAlchemyFormEntry { LocalFormId = 0xFF000003, EffectStart = 0, EffectCount = 0 });
    }

    [Fact]
    public void The_local_players_new_potions_become_networked_form_entities_once()
    {
        var archetypes = new ClientOblivionMpArchetypeRegistration();
        // The same registration goes to the store and to the system, and its archetype is the one
        // new entities carry.
        var world = new Store([archetypes]);
        var clientState = new ClientState();
        var eventBus = new OblivionMpEventBus();
        var system = new LocalPlayerCharacterAlchemyFormSyncSystem(eventBus, world,
            new ClientNetworkedEntityState(world, clientState), new OblivionMpPlayerState(clientState, world),
            archetypes, NullLogger.Instance);
        world.SystemRoot.Add(system);
        system.BindNative(new() { Target = (void*)1, ReadLocalPlayerForms = &ReadPotions });

        // Player 1 with a nonzero mapping, together with SetConnected as player 1, makes this the
        // local main character through OblivionMpPlayerState.
        var character = world.CreateEntity();
        character.Set(new MainCharacterComponent { PlayerId = new PlayerId(1) });
        character.Set(new MappingComponent<nint>(0x1000));
        clientState.SetConnected(new PlayerId(1), world.CreateEntity());
        var materialized = world.CreateEntity();
        // Already holds 0xFF000003, like a form materialized from another player's.
        materialized.Set(new LocalDynamicFormComponent(0xFF000003));
        // Maps each local form id to every entity holding it, so a duplicate would show.
        var byFormId = world.ComponentIndex<LocalDynamicFormComponent, uint>();
        // Reset so the count covers only the updates below.
        _reads = 0;

        // The game is not asked outside a gameplay level.
        world.SystemRoot.Update(new UpdateTick(0.016f));
        Assert.Equal(0, _reads);

        eventBus.TryInvokeBeginPlayGameplayLevel(new NativeString256("Tamriel"));
        world.SystemRoot.Update(new UpdateTick(0.016f));
        // Two updates give two reads of the same ids.
        world.SystemRoot.Update(new UpdateTick(0.016f));

        Assert.Equal(2, _reads);
        // Single fails if the second read had added another entity for the same id.
        var brew = Assert.Single(byFormId[0xFF000001]);
        var form = brew.GetComponent<AlchemyFormComponent>();
        Assert.Equal(("Brew", 40, 0.5f), (form.Name.ToManaged(), form.Value, form.Weight));
        // Only the two magnitudes of its own slice are kept.
        Assert.Equal([10, 20], Enumerable.Range(0, form.Effects.Count).Select(i => form.Effects[i].Magnitude));
        // Owner is the connected player 1.
        Assert.Equal(new PlayerId(1), brew.GetComponent<MetadataComponent>().Owner);
        Assert.Equal(archetypes.AlchemyFormEntityArchetype, brew.GetComponent<MetadataComponent>().Archetype);

        var tonic = Assert.Single(byFormId[0xFF000002]).GetComponent<AlchemyFormComponent>();
        Assert.Equal(30, Assert.Single(Enumerable.Range(0, tonic.Effects.Count).Select(i => tonic.Effects[i].Magnitude)));

        // The form another player made stays the one entity it was.
        Assert.Equal(materialized, Assert.Single(byFormId[0xFF000003]));
    }
}
