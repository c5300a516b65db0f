// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using System.Collections.Concurrent;
using System.Reflection;
using BraviLor.Api.ECS.Worlds;
using BraviLor.Api.Multiplayer.ECS.Components;
using Friflo.Engine.ECS;

namespace BraviLor.Api.ECS.Managers;

/// <summary>
/// Disposes the components of a deleted entity that are <see cref="IDisposable"/>, in place, so
/// what they own (native memory, handles) is freed with the entity. Which components an entity has
/// is taken from the archetype named in its metadata; an entity without metadata has nothing here.
/// </summary>
public class DisposableEntityDeleteImpl(Store world) : IEntityDeleteImpl
{
    private static readonly MethodInfo _disposeComponent =
        typeof(DisposableEntityDeleteImpl).GetMethod(nameof(DisposeComponent), BindingFlags.NonPublic | BindingFlags.Static)!;

    /// <summary>One disposer per component type, or null for types that are not disposable.</summary>
    private static readonly ConcurrentDictionary<Type, Action<Entity>?> _disposers = new();

    public void Delete(Entity entity)
    {
        if (!entity.TryGetComponent<MetadataComponent>(out var metadata)
            || !world.TryGetArchetype(metadata.Archetype, out var componentTypes))
            return;

        foreach (var type in componentTypes)
            _disposers.GetOrAdd(type, CreateDisposer)?.Invoke(entity);
    }

    private static Action<Entity>? CreateDisposer(Type componentType)
        => componentType.IsValueType && typeof(IDisposable).IsAssignableFrom(componentType)
            ? _disposeComponent.MakeGenericMethod(componentType).CreateDelegate<Action<Entity>>()
            : null;

    private static void DisposeComponent<T>(Entity entity) where T : struct, IComponent, IDisposable
    {
        if (entity.HasComponent<T>())
            entity.GetComponent<T>().Dispose();
    }
}
