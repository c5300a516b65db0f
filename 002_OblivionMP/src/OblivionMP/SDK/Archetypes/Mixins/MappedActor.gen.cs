using System.ComponentModel;
using System.Runtime.CompilerServices;
using BraviLor.Api.ECS.Components;
using BraviLor.SDK.Archetypes;
using BraviLor.SDK.Attributes;
using BraviLor.SDK.Entities;
using BraviLor.SDK.Chunks;

namespace OblivionMP.SDK.Archetypes.Mixins;

/// <summary>
/// The engine object behind the entity -- its handle's address.
///
/// <para>
/// Indexed: every reference into the game resolves the pawn believed to be at an address
/// through the map this fills, so a stale address resolves to nothing rather than to
/// whatever the engine put there since.
/// </para>
/// </summary>
[ArchetypeMixin(Replication.Local)]
[Extends(typeof(Common.Archetypes.MainCharacter))]
[Extends(typeof(Common.Archetypes.Npc))]
[Extends(typeof(Common.Archetypes.Furniture))]
[ExplicitComponent(typeof(MappingComponent<nint>))]
public readonly struct MappedActor : IArchetypeMixin, IArchetypeQueryable, IEntityShape, IIndexed<nint>
{
    private readonly EntityHandle _handle;

    /// <summary>
    /// Exposed as GameObject in the explicit member mapping while named Pawn here; it has a getter
    /// only, since the address comes from the mapping component.
    /// </summary>
    [ExplicitMember("GameObject")]
    public nint Pawn
    {
        // The address is the mapping component's in-game key, the same value the index looks
        // entities up by.
        get => MappedActorAccessors.GetPawn(in _handle);
    }
    [EditorBrowsable(EditorBrowsableState.Never)]
    public MappedActor(EntityHandle handle)
    {
        _handle = handle;
    }

    EntityHandle IArchetypeQueryable.Handle
    {
        get => _handle;
        init => _handle = value;
    }

    EntityHandle IEntityShape.Handle => _handle;

    ComponentSet IArchetypeQueryable.Components => MappedActorAccessors.Components;

    public MappedActor Keep()
    {
        return this;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public static void ObserveCreated(EntityHandler handler)
    {
        // Observing creation lets a caller add the address to its map as soon as an entity is
        // mapped.
        CreateHandlerRegistry.Observe(MappedActorAccessors.Components, handler);
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public static void ObserveDeleted(EntityHandler handler)
    {
        // Observing deletion lets a caller drop the address, so a freed engine object is not
        // resolved to an old entity.
        DeleteHandlerRegistry.Observe(MappedActorAccessors.Components, handler);
    }
}
