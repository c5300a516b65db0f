using System.ComponentModel;
using System.Numerics;
using BraviLor.Relay.Common.Oblivion.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Values;
using BraviLor.SDK.Archetypes;
using BraviLor.SDK.Entities;

namespace OblivionMP.SDK.Common.Archetypes;

/// <summary>
/// A stack of items lying in the world. Its properties can be written, e.g. by a mod spawning an
/// item, and the writes land on the entity.
/// </summary>
public readonly struct DroppedItem : IArchetypeQueryable, IEntityShape
{
    private readonly EntityHandle _handle;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public DroppedItem(EntityHandle handle)
    {
        _handle = handle;
    }

    /// <summary>
    /// Components every entity of this archetype carries. The archetype itself is told by the
    /// binding of this type's full name to its archetype id.
    /// </summary>
    public static ComponentSet Components { get; } = ComponentSet.Of<DroppedItemExtraDataComponent>();

    public Vector3 Position
    {
        get => _handle.GetComponent<TransformComponent>().Position;
        set => _handle.GetComponent<TransformComponent>().Position = value;
    }

    /// <summary>
    /// The item's form; a plain form id converts to it.
    /// </summary>
    public NetworkFormId BaseId
    {
        get => _handle.GetComponent<BaseIdComponent>().BaseId;
        set => _handle.GetComponent<BaseIdComponent>().BaseId = value;
    }

    public int StackSize
    {
        get => _handle.GetComponent<StackCountComponent>().Count;
        set => _handle.GetComponent<StackCountComponent>().Count = value;
    }

    /// <summary>Grid X of the exterior cell the item lies in; meaningless in an interior.</summary>
    public int ParentCellX
    {
        get => _handle.GetComponent<ParentCellComponent>().X;
        set => _handle.GetComponent<ParentCellComponent>().X = value;
    }

    /// <summary>Grid Y of the exterior cell the item lies in; meaningless in an interior.</summary>
    public int ParentCellY
    {
        get => _handle.GetComponent<ParentCellComponent>().Y;
        set => _handle.GetComponent<ParentCellComponent>().Y = value;
    }

    public ParentCellKind ParentCellKind
    {
        get => _handle.GetComponent<ParentCellComponent>().Kind;
        set => _handle.GetComponent<ParentCellComponent>().Kind = value;
    }

    EntityHandle IArchetypeQueryable.Handle
    {
        get => _handle;
        init => _handle = value;
    }

    EntityHandle IEntityShape.Handle => _handle;

    ComponentSet IArchetypeQueryable.Components => Components;
}
