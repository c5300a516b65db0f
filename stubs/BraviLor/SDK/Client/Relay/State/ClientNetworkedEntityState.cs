// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using System.Reflection;
using BraviLor.Api.ECS.Worlds;
using BraviLor.Api.Idents;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Api.Multiplayer.ECS.Values;
using BraviLor.Api.State;
using Friflo.Engine.ECS;

namespace BraviLor.SDK.Client.Relay.State;

/// <summary>Sets the components of an entity being created, over the defaults of its archetype.</summary>
public readonly struct EntityBuilder(Entity entity)
{
    public void Add<T>(in T component) where T : struct, IComponent => entity.Set(component);
}

/// <summary>
/// Creates the networked entities this client makes itself. Each gets the components of its
/// archetype and metadata naming this client as owner, with a network id made of the local player
/// and a running count, so ids made by different clients never meet.
/// </summary>
public class ClientNetworkedEntityState(Store world, ClientState state) : IClientEntityManager
{
    private static readonly MethodInfo _addDefault =
        typeof(ClientNetworkedEntityState).GetMethod(nameof(AddDefault), BindingFlags.NonPublic | BindingFlags.Static)!;

    private uint _created;

    /// <summary>An entity that belongs to no area, so it lives on while the player moves between areas.</summary>
    public Entity CreateGlobalEntity(ArchetypeId archetype, Action<EntityBuilder> build)
    {
        if (!world.TryGetArchetype(archetype, out _))
            throw new ArgumentException($"Archetype {archetype.RawValue} is not registered.", nameof(archetype));

        var entity = CreateWithDefaults(world, archetype);
        var owner = state.LocalPlayerId ?? PlayerId.Invalid;
        entity.Set(new MetadataComponent
        {
            NetId = new NetworkId(((ulong)owner.RawValue << 32) | ++_created),
            Owner = owner,
            Archetype = archetype,
        });
        build(new EntityBuilder(entity));
        return entity;
    }

    /// <summary>An entity in the scope of the area this client is in, so it goes to the area's players and goes when the area is left.</summary>
    public Entity CreateAreaEntity(ArchetypeId archetype, Action<EntityBuilder> build) => CreateGlobalEntity(archetype, builder =>
    {
        builder.Add(new InScopeComponent { ScopeEntity = state.CurrentAreaEntity ?? default });
        build(builder);
    });

    /// <summary>An entity with the default value of each component of the archetype; an unknown archetype gives a bare entity.</summary>
    internal static Entity CreateWithDefaults(Store world, ArchetypeId archetype)
    {
        var entity = world.CreateEntity();
        if (world.TryGetArchetype(archetype, out var componentTypes))
        {
            foreach (var type in componentTypes)
                _addDefault.MakeGenericMethod(type).Invoke(null, [entity]);
        }
        return entity;
    }

    private static void AddDefault<T>(Entity entity) where T : struct, IComponent => entity.Set(default(T));
}
