// Part of a stand-in for the BraviLor multiplayer framework, written from the project's callers.
using System.ComponentModel;
using BraviLor.Api.Idents;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.SDK.Entities;

namespace BraviLor.SDK.Archetypes.Core;

/// <summary>
/// An area players share, the entity its scope lives on; looked up by its area id, and the scope
/// other queries can be narrowed to.
/// </summary>
public readonly struct Area : IArchetypeQueryable, IEntityShape, IIndexed<AreaId>
{
    private readonly EntityHandle _handle;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public Area(EntityHandle handle)
    {
        _handle = handle;
    }

    /// <summary>Every area entity carries its scope, and nothing else does.</summary>
    public static ComponentSet Components { get; } = ComponentSet.Of<AreaScopeComponent>();

    EntityHandle IArchetypeQueryable.Handle
    {
        get => _handle;
        init => _handle = value;
    }

    EntityHandle IEntityShape.Handle => _handle;

    ComponentSet IArchetypeQueryable.Components => Components;
}
