/*
 * Turns a networked component mask into Friflo entity marks. At construction the registry is
 * walked through a callback. For each component type it reports, the callback stores that type's
 * networked id with a delegate that calls entity.Mark<T>(). MarkFromApi then runs each stored
 * delegate whose id the mask contains.
 */
using Friflo.Engine.ECS;
using OblivionMpCSharpMod.ECS.Entities;
using OblivionMpCSharpMod.ECS.Values;
using OblivionMpCSharpMod.ECS.Components;

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using BraviLor.Api.Idents;

using BraviLor.Api;
using BraviLor.Api.Multiplayer;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Api.Multiplayer.ECS.Values;

using BraviLor.Api.Multiplayer.ECS.Registry;

namespace OblivionMpCSharpMod.Save;

internal sealed class ApiMaskHelper
{
    private readonly Dictionary<NetworkedComponentId, Action<Entity>> _marks = [];

    public ApiMaskHelper(INetworkedComponentRegistry registry)
    {
        // Fills _marks; any mod component the registry reports makes this constructor throw.
        registry.Accept(new RegisterMarkCallback(this));
    }

    /// <summary>
    /// Marks on the entity every registered networked component that the mask contains; components
    /// not registered here are skipped.
    /// </summary>
    public void MarkFromApi(Entity entity, NetworkedComponentMask components)
    {
        // Walks the registered entries rather than the mask, so the cost grows with the number of
        // registered components.
        foreach ((NetworkedComponentId id, Action<Entity> mark) in _marks)
        {
            if (components.Contains(id)) mark(entity);
        }
    }

    /// <summary>
    /// Dictionary.Add throws if the registry reports the same id twice.
    /// </summary>
    private void RegisterMark(NetworkedComponentId id, Action<Entity> mark) => _marks.Add(id, mark);

    private class RegisterMarkCallback : INetworkedComponentRegistryCallback
    {
        ApiMaskHelper owner;
        public RegisterMarkCallback(ApiMaskHelper owner)
        {
            this.owner = owner;
        }

        public void AcceptModComponent(INetworkedComponentRegistry registry, ModComponentInfo info, string typeFullName)
            => throw new NotSupportedException(
                $"{nameof(INetworkedComponentRegistryCallback.AcceptModComponent)} is not supported here: the client does not load server mods, so it never sees a mod component. " +
                $"Offending component: {typeFullName}.");

        public void AcceptComponent<T>(INetworkedComponentRegistry registry, T defaultValue = default) where T : struct, INetworkedComponent
        {
            // The static generic lambda captures nothing; each entry marks exactly one fixed
            // component type T.
            owner.RegisterMark(registry.GetNetworkedComponentId<T>(), static entity => entity.Mark<T>());
        }

    }
}
