/*
 * Wraps an entity handle as a get-only view of a horse's RiddenByComponent, giving its rider both
 * as a player id and as a ref id, and hands the same handle to the query and shape interfaces.
 */
using System.ComponentModel;
using BraviLor.Api.Idents;
using BraviLor.Relay.Common.Oblivion.ECS.Components;
using BraviLor.SDK.Archetypes;
using BraviLor.SDK.Entities;

namespace OblivionMP.SDK.Common.Archetypes.Mixins;

/// <summary>
/// Who rides a horse: a player, or an npc by its ref id.
/// </summary>
public readonly struct RiddenBy : IArchetypeMixin, IArchetypeQueryable, IEntityShape
{
    private readonly EntityHandle _handle;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public RiddenBy(EntityHandle handle)
    {
        _handle = handle;
    }

    /// <summary>
    /// Both getters read this one component, so it is all the set lists.
    /// </summary>
    public static ComponentSet Components { get; } = ComponentSet.Of<RiddenByComponent>();

    public PlayerId Rider => _handle.GetComponent<RiddenByComponent>().Rider;

    public uint RiderRefId => _handle.GetComponent<RiddenByComponent>().RiderRefId;

    EntityHandle IArchetypeQueryable.Handle
    {
        get => _handle;
        // An init accessor may assign the readonly field because it runs only during
        // initialization.
        init => _handle = value;
    }

    EntityHandle IEntityShape.Handle => _handle;

    ComponentSet IArchetypeQueryable.Components => Components;
}
