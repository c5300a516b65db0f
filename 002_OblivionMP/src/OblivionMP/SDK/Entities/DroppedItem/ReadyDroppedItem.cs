using Friflo.Engine.ECS;
using OblivionMpCSharpMod;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Values;
using BraviLor.SDK.Common.Entities;

namespace OblivionMP.SDK.Entities.DroppedItem;

/// <summary>
/// Represents a dropped item within the Oblivion multiplayer environment,
/// encapsulating its synchronization context and underlying ECS entity.
/// Provides functionality to access and manipulate specific item-related
/// components, including its form ID and stack size.
/// </summary>
[Obsolete("Use the DroppedItem archetype instead.")]
public readonly struct ReadyDroppedItem : IReadyEntity<ReadyDroppedItem>, IReadyConvertable<ReadyDroppedItem, ReadyActor>, IReadyConvertable<ReadyDroppedItem, ReadyObject>
{
    /// <summary>
    /// The wrapper only pairs the api with the entity; all state is read from components on each
    /// access.
    /// </summary>
    private ISynchronizationApi Api { get; }
    internal Entity Entity { get; }

    internal ReadyDroppedItem(ISynchronizationApi api, Entity entity)
    {
        Api = api;
        Entity = entity;
    }

    /// <summary>
    /// Converts a <see cref="ReadyDroppedItem"/> instance into a <see cref="ReadyObject"/> instance.
    /// </summary>
    /// <param name="droppedItem">The <see cref="ReadyDroppedItem"/> instance to convert.</param>
    /// <returns>A <see cref="ReadyObject"/> instance constructed from the synchronization context and entity of the <paramref name="droppedItem"/>.</returns>
    public static implicit operator ReadyObject(ReadyDroppedItem droppedItem) => new(droppedItem.Api, droppedItem.Entity);

    /// Converts a <see cref="ReadyObject"/> instance into a <see cref="ReadyDroppedItem"/> instance.
    /// <param name="obj">The <see cref="ReadyObject"/> instance to convert.</param>
    public static explicit operator ReadyDroppedItem(ReadyObject obj)
    {
        // Downcasts are checked against the entity's archetype, so a wrong archetype throws
        // InvalidCastException instead of yielding a wrapper whose component reads fail later.
        if (!IsDroppedItem(obj.Entity))
        {
            throw new InvalidCastException("The provided ReadyObject is not ReadyDroppedItem.");
        }
        return new ReadyDroppedItem(obj.Api, obj.Entity);
    }

    /// <summary>
    /// Converts a <see cref="ReadyDroppedItem"/> instance into a <see cref="ReadyCharacter"/> instance.
    /// </summary>
    /// <param name="droppedItem">The <see cref="ReadyDroppedItem"/> instance to convert.</param>
    /// <returns>A <see cref="ReadyCharacter"/> instance constructed from the synchronization context and entity of the <paramref name="droppedItem"/>.</returns>
    public static implicit operator ReadyCharacter(ReadyDroppedItem droppedItem) => new(droppedItem.Api, droppedItem.Entity);

    /// Converts a <see cref="ReadyCharacter"/> instance into a <see cref="ReadyDroppedItem"/> instance.
    /// <param name="character">The <see cref="ReadyCharacter"/> instance to convert.</param>
    public static explicit operator ReadyDroppedItem(ReadyCharacter character)
    {
        if (!IsDroppedItem(character.Entity))
        {
            throw new InvalidCastException("The provided ReadyCharacter is not ReadyDroppedItem.");
        }
        return new ReadyDroppedItem(character.Api, character.Entity);
    }

    /// <summary>
    /// Requires a MetadataComponent on the entity; the comparison is by archetype identity from the
    /// DI-provided archetype set.
    /// </summary>
    private static bool IsDroppedItem(Entity entity) => entity.GetComponent<MetadataComponent>().Archetype ==
                                                        DI.Instance.OblivionArchetypes.DroppedItemArchetype;

    /// <summary>
    /// Used by generic code through IReadyEntity to rebuild a wrapper from an api and entity pair.
    /// </summary>
    ReadyDroppedItem IReadyEntity<ReadyDroppedItem>.Construct(ISynchronizationApi api, Entity entity) => new(api, entity);

    void IReadyEntity<ReadyDroppedItem>.Deconstruct(out ISynchronizationApi api, out Entity entity)
    {
        api = Api;
        entity = Entity;
    }

    /// <summary>
    /// Gets the base form ID of the dropped item
    /// </summary>
    /// <value>A <see cref="NetworkFormId"/> representing the base form ID.</value>
    public NetworkFormId FormId => Entity.GetComponent<BaseIdComponent>().BaseId;

    /// <summary>
    /// Gets the stack size of the dropped item
    /// </summary>
    /// <value>An <see langword="int"/> representing the stack size.</value>
    public int StackSize => Entity.GetComponent<StackCountComponent>().Count;
}
