// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using BraviLor.Api.ECS.Worlds;
using BraviLor.Api.Idents;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.SDK.Archetypes;
using BraviLor.SDK.Archetypes.Core;
using BraviLor.SDK.Client.Relay.State;
using BraviLor.SDK.Entities;
using Friflo.Engine.ECS;

namespace BraviLor.SDK.Client.Entities;

/// <summary>The SDK's view of the world's entities for mods; the host makes it before any mod code runs.</summary>
public interface IEntities
{
    /// <summary>Every entity of the shape, read when enumerated.</summary>
    EntityQuery<T> Query<T>() where T : struct, IArchetypeQueryable;

    /// <summary>Every entity carrying both shapes, read when enumerated.</summary>
    EntityQuery<T1, T2> Query<T1, T2>() where T1 : struct, IArchetypeQueryable where T2 : struct, IArchetypeQueryable;

    /// <summary>The entity of the shape whose key is <paramref name="key"/>; false when there is none.</summary>
    bool TryLookup<TShape, TKey>(TKey key, out TShape shape) where TShape : struct, IArchetypeQueryable, IIndexed<TKey>;

    /// <summary>
    /// A new networked entity of the shape's archetype in <paramref name="area"/>, owned by this
    /// client: the other players of the area get it, and it goes when the area is left.
    /// </summary>
    T Create<T>(Area area) where T : struct, IArchetypeQueryable;
}

/// <summary>
/// The view the framework registers for <see cref="IEntities"/>. A client holds only the area it
/// is in, so an area is looked up through the client's state; other shapes through the component
/// their key is in.
/// </summary>
internal sealed class Entities(Store world, ClientState state, ClientNetworkedEntityState created) : IEntities
{
    public EntityQuery<T> Query<T>() where T : struct, IArchetypeQueryable => new(world);

    public EntityQuery<T1, T2> Query<T1, T2>() where T1 : struct, IArchetypeQueryable where T2 : struct, IArchetypeQueryable => new(world);

    public bool TryLookup<TShape, TKey>(TKey key, out TShape shape) where TShape : struct, IArchetypeQueryable, IIndexed<TKey>
    {
        var found = typeof(TShape) == typeof(Area)
            ? key is AreaId area && state.CurrentAreaId == area ? state.CurrentAreaEntity : null
            : IndexRegistry.Find<TShape, TKey>(world, key);
        shape = found is { IsNull: false } entity ? Shape<TShape>(entity) : default;
        return found is { IsNull: false };
    }

    public T Create<T>(Area area) where T : struct, IArchetypeQueryable
    {
        // Made as this client makes its own entities; the area's scope is what makes it the area's.
        ShapeArchetypes.TryGet(typeof(T), out var archetype);
        var areaEntity = EntityHandle.Of(in area).Entity;
        return Shape<T>(created.CreateGlobalEntity(archetype, builder => builder.Add(new InScopeComponent { ScopeEntity = areaEntity })));
    }

    /// <summary>Shapes are made over a handle by their one public constructor, as the framework's generated code does.</summary>
    internal static T Shape<T>(Entity entity) where T : struct, IArchetypeQueryable
        => (T)Activator.CreateInstance(typeof(T), new EntityHandle(entity))!;
}
