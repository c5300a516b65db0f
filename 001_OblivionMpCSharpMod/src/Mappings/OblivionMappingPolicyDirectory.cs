/*
 * Decides whether a native game pointer is mapped to a main-character entity, and forwards policy
 * lookups to the wrapped mapping policy directory. IsMainCharacterMapped does the real check: the
 * pointer must be non-null and non-zero, known to the mapped-entity manager, tagged with the
 * main-character archetype, and referred back to by the wrapper's Pawn. Both IsCharacterMapped
 * overloads build on that check and unwrap the raw Friflo entity.
 */
using System.Diagnostics.CodeAnalysis;
using BraviLor.Api.Idents;

using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Api.Multiplayer.ECS.Values;

using OblivionMpCSharpMod.ECS.Entities;
using OblivionMpCSharpMod.ECS.Values;
using OblivionMpCSharpMod.ECS.Components;

using OblivionMpCSharpMod.ECS.Registry;
using OblivionMpCSharpMod.GameEvents;

namespace OblivionMpCSharpMod.Mappings;

internal class OblivionMappingPolicyDirectory(BraviLor.Api.Mapping.IMappingPolicyDirectory policyDir, BraviLor.Api.Mapping.IMappedEntityManager<nint> mappedEntities, ClientOblivionMpArchetypeRegistration oblivionArchetype)
{

    /// <summary>
    /// Only main characters count: a pointer mapped to an entity of any other archetype yields
    /// false.
    /// </summary>
    public bool IsCharacterMapped(nint? character, [NotNullWhen(true)] out Friflo.Engine.ECS.Entity? entity)
    {
        if (character is null or 0)
        {
            entity = null;
            return false;
        }

        if (this.IsMainCharacterMapped(character, out var main))
        {
            entity = main.Value.Entity;
            return true;
        }
        entity = null;
        return false;
    }

    public bool IsCharacterMapped(nint? character, [NotNullWhen(true)] out Friflo.Engine.ECS.Entity? entity, [NotNullWhen(true)] out ArchetypeId? archetype)
    {
        if (character is null or 0)
        {
            entity = null;
            archetype = null;
            return false;
        }

        if (this.IsMainCharacterMapped(character, out var main))
        {
            entity = main.Value.Entity;
            // On success the archetype is always the main-character one, because that is the only
            // case that reaches this line.
            archetype = oblivionArchetype.MainCharacterArchetype;
            return true;
        }
        entity = null;
        archetype = null;
        return false;
    }

    public bool IsMainCharacterMapped(nint? character, [NotNullWhen(true)] out MainCharacterEntity? mainEntity)
    {
        if (character is null or 0)
        {
            mainEntity = null;
            return false;
        }

        // Pointers the mapped-entity manager has never seen stop here with false.
        if (!mappedEntities.IsMapped(character.Value, out var entity))
        {
            mainEntity = null;
            return false;
        }

        // Example: a pointer mapped to an entity whose metadata names a different archetype stops
        // here with false, before any wrapper is built.
        if (entity.Value.GetComponent<MetadataComponent>().Archetype != oblivionArchetype.MainCharacterArchetype)
        {
            mainEntity = null;
            return false;
        }

        mainEntity = new MainCharacterEntity(entity.Value);

        // Rejects a wrapper that is null or whose Pawn differs from the queried pointer. For
        // example, if the entity is found for pointer A but its Pawn holds B, the result is false.
        if (mainEntity.Value.IsNull || mainEntity.Value.Pawn != character.Value)
        {
            mainEntity = null;
            return false;
        }

        return true;
    }

    // Forward to the wrapped policy directory.
    public BraviLor.Api.Mapping.Policies.Data.IMappingDataPolicy<Friflo.Engine.ECS.Entity> ForData<TComponent>()
        where TComponent : struct, BraviLor.Api.Mapping.Tags.IMappingContext<Friflo.Engine.ECS.Entity>
        => policyDir.ForData<TComponent>();

    /// <summary>
    /// Same forwarding, for components whose mapping context is a type other than Entity.
    /// </summary>
    public BraviLor.Api.Mapping.Policies.Data.IMappingDataPolicy<TContext> ForData<TComponent, TContext>()
        where TComponent : struct, BraviLor.Api.Mapping.Tags.IMappingContext<TContext>
        => policyDir.ForData<TComponent, TContext>();

    public BraviLor.Api.Mapping.Policies.Event.IMappingEventPolicy<Friflo.Engine.ECS.Entity> ForEvent<TEvent>()
        where TEvent : struct, System.IEquatable<TEvent>, BraviLor.Api.Mapping.Tags.IMappingContext<Friflo.Engine.ECS.Entity>
        => policyDir.ForEvent<TEvent>();

    /// <summary>
    /// Event policies forward the same way; this overload also requires the context type to be a
    /// struct.
    /// </summary>
    public BraviLor.Api.Mapping.Policies.Event.IMappingEventPolicy<TContext> ForEvent<TEvent, TContext>()
        where TEvent : struct, System.IEquatable<TEvent>, BraviLor.Api.Mapping.Tags.IMappingContext<TContext>
        where TContext : struct
        => policyDir.ForEvent<TEvent, TContext>();
}
