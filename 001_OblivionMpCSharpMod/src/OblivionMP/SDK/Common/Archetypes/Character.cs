using System.ComponentModel;
using BraviLor.Relay.Common.Oblivion.ECS.Components;
using BraviLor.SDK.Archetypes;
using BraviLor.SDK.Entities;

namespace OblivionMP.SDK.Common.Archetypes;

/// <summary>
/// Any character, a player's or not: the shape the archetypes of characters share, so an event can
/// name a character without knowing which.
/// </summary>
public readonly struct Character : IArchetypeQueryable, IEntityShape
{
    private readonly EntityHandle _handle;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public Character(EntityHandle handle)
    {
        _handle = handle;
    }

    /// <summary>
    /// Components every character carries and nothing else does: it can be hurt and it moves by
    /// animation. No archetype is bound to this shape, so these alone tell a character.
    /// </summary>
    public static ComponentSet Components { get; } = ComponentSet.Of<VitalsComponent, AnimationMovementComponent>();

    EntityHandle IArchetypeQueryable.Handle
    {
        get => _handle;
        init => _handle = value;
    }

    EntityHandle IEntityShape.Handle => _handle;

    ComponentSet IArchetypeQueryable.Components => Components;
}
