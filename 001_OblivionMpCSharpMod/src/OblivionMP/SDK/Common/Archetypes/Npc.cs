using System.ComponentModel;
using BraviLor.Relay.Common.Oblivion.ECS.Components;
using BraviLor.SDK.Archetypes;
using BraviLor.SDK.Entities;

namespace OblivionMP.SDK.Common.Archetypes;

/// <summary>
/// A non-player character or creature the server keeps, horses included; one client at a time
/// simulates it.
/// </summary>
public readonly struct Npc : IArchetypeQueryable, IEntityShape
{
    private readonly EntityHandle _handle;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public Npc(EntityHandle handle)
    {
        _handle = handle;
    }

    /// <summary>
    /// Components every entity of this archetype carries. The archetype itself is told by the
    /// binding of this type's full name to its archetype id.
    /// </summary>
    public static ComponentSet Components { get; } = ComponentSet.Of<RefIdComponent, AiStateComponent>();

    /// <summary>The server's reference id of the character, the same in every game.</summary>
    public uint RefId => _handle.GetComponent<RefIdComponent>().RefId;

    EntityHandle IArchetypeQueryable.Handle
    {
        get => _handle;
        init => _handle = value;
    }

    EntityHandle IEntityShape.Handle => _handle;

    ComponentSet IArchetypeQueryable.Components => Components;
}
