using System.ComponentModel;
using BraviLor.Relay.Common.Oblivion.ECS.Components;
using BraviLor.SDK.Archetypes;
using BraviLor.SDK.Entities;

namespace OblivionMP.SDK.Common.Archetypes;

/// <summary>
/// A plant or other harvestable reference, whose harvested state is kept by the server.
/// </summary>
public readonly struct Flora : IArchetypeQueryable, IEntityShape
{
    private readonly EntityHandle _handle;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public Flora(EntityHandle handle)
    {
        _handle = handle;
    }

    /// <summary>
    /// Components every entity of this archetype carries. The archetype itself is told by the
    /// binding of this type's full name to its archetype id.
    /// </summary>
    public static ComponentSet Components { get; } = ComponentSet.Of<FloraComponent>();

    EntityHandle IArchetypeQueryable.Handle
    {
        get => _handle;
        init => _handle = value;
    }

    EntityHandle IEntityShape.Handle => _handle;

    ComponentSet IArchetypeQueryable.Components => Components;
}
