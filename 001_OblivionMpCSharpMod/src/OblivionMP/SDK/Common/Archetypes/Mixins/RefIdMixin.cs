using System.ComponentModel;
using BraviLor.Relay.Common.Oblivion.ECS.Components;
using BraviLor.SDK.Archetypes;
using BraviLor.SDK.Entities;

namespace OblivionMP.SDK.Common.Archetypes.Mixins;

/// <summary>
/// The server's reference id of the entity, the same in every game; 0 for an entity the server
/// gave none, e.g. one a client created.
/// </summary>
public readonly struct RefIdMixin : IArchetypeMixin, IArchetypeQueryable, IEntityShape
{
    private readonly EntityHandle _handle;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public RefIdMixin(EntityHandle handle)
    {
        _handle = handle;
    }

    public static ComponentSet Components { get; } = ComponentSet.Of<RefIdComponent>();

    public uint RefId => _handle.GetComponent<RefIdComponent>().RefId;

    EntityHandle IArchetypeQueryable.Handle
    {
        get => _handle;
        init => _handle = value;
    }

    EntityHandle IEntityShape.Handle => _handle;

    ComponentSet IArchetypeQueryable.Components => Components;
}
