// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using System.Reflection;
using Friflo.Engine.ECS;

namespace BraviLor.Api.Mapping.Data;

/// <summary>
/// Decides with the data policies of the directory, which must be a
/// <see cref="MappingPolicyDirectory"/> so components need not be declared with a context.
/// </summary>
public class ComponentFieldMappingRegistry(IMappingPolicyDirectory policies) : IComponentFieldMappingRegistry
{
    private readonly MappingPolicyDirectory _policies = (MappingPolicyDirectory)policies;

    /// <summary>Writes fields of one entity's T, named by their index: the Nth instance field in declaration order.</summary>
    public readonly struct SetFromApiHelper<T> where T : struct, IComponent
    {
        private readonly Entity _entity;

        internal SetFromApiHelper(Entity entity) => _entity = entity;

        /// <summary>Writes the field in place; TValue must be the field's own type.</summary>
        public void SetFromApi<TValue>(int field, TValue value)
        {
            var info = Fields<T>.ByIndex[field];
            if (info.FieldType != typeof(TValue))
                throw new ArgumentException(
                    $"{typeof(T).Name}.{info.Name} is a {info.FieldType.Name}, not a {typeof(TValue).Name}.", nameof(value));

            ref var component = ref _entity.GetComponent<T>();
            info.SetValueDirect(__makeref(component), value!);
        }
    }

    /// <summary>Proof that the entity's T may be written to the game.</summary>
    public readonly struct SyncToGameHelper<T> where T : struct, IComponent;

    /// <summary>Proof that the game's value may be read into the entity's T.</summary>
    public readonly struct LoadFromGameHelper<T> where T : struct, IComponent;

    /// <summary>
    /// A mod let set the value sets it, through the helper or in place, so from now until the game has
    /// taken it the world's value goes to the game and the game's is not loaded over it.
    /// </summary>
    public bool CanSetFromApi<T>(Entity entity, out SetFromApiHelper<T> helper) where T : struct, IComponent
    {
        helper = new SetFromApiHelper<T>(entity);
        if (!entity.HasComponent<T>() || !_policies.DataPolicy<Entity>(typeof(T)).CanSetFromApi(entity))
            return false;
        _policies.SetFromApi(entity, typeof(T));
        return true;
    }

    public bool CanSyncToGame<T>(Entity entity, out SyncToGameHelper<T> helper) where T : struct, IComponent
    {
        helper = default;
        return entity.HasComponent<T>() && (_policies.IsSetFromApi(entity, typeof(T)) || _policies.DataPolicy<Entity>(typeof(T)).CanSyncToGame(entity));
    }

    public bool CanLoadFromGame<T>(Entity entity, out LoadFromGameHelper<T> helper) where T : struct, IComponent
    {
        helper = default;
        return entity.HasComponent<T>() && !_policies.IsSetFromApi(entity, typeof(T)) && _policies.DataPolicy<Entity>(typeof(T)).CanLoadFromGame(entity);
    }

    /// <summary>The instance fields of T in declaration order, which metadata tokens keep.</summary>
    private static class Fields<T>
    {
        public static readonly FieldInfo[] ByIndex = typeof(T)
            .GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            .OrderBy(f => f.MetadataToken)
            .ToArray();
    }
}
