using System.ComponentModel;
using System.Runtime.CompilerServices;
using BraviLor.Api.Idents;
using BraviLor.Relay.Common.Oblivion.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Values;
using BraviLor.SDK.Archetypes;
using BraviLor.SDK.Entities;

namespace OblivionMP.SDK.Common.Archetypes;

/// <summary>
/// A player's own character, one per player.
/// </summary>
public readonly struct MainCharacter : IArchetypeQueryable, IEntityShape, IIndexed<PlayerId>
{
    private readonly EntityHandle _handle;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public MainCharacter(EntityHandle handle)
    {
        _handle = handle;
    }

    /// <summary>
    /// Components every entity of this archetype carries. The archetype itself is told by the
    /// binding of this type's full name to its archetype id.
    /// </summary>
    public static ComponentSet Components { get; } = ComponentSet.Of<MainCharacterComponent>();

    /// <summary>The player whose character this is.</summary>
    public PlayerId PlayerId => _handle.GetComponent<MainCharacterComponent>().PlayerId;

    /// <summary>Grid X of the exterior cell the character is in; meaningless in an interior.</summary>
    public int ParentCellX => _handle.GetComponent<ParentCellComponent>().X;

    /// <summary>Grid Y of the exterior cell the character is in; meaningless in an interior.</summary>
    public int ParentCellY => _handle.GetComponent<ParentCellComponent>().Y;

    public ParentCellKind ParentCellKind => _handle.GetComponent<ParentCellComponent>().Kind;

    EntityHandle IArchetypeQueryable.Handle
    {
        get => _handle;
        init => _handle = value;
    }

    EntityHandle IEntityShape.Handle => _handle;

    ComponentSet IArchetypeQueryable.Components => Components;

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal static class Index
    {
        /// <summary>
        /// Main characters are looked up by the player they belong to.
        /// </summary>
        [ModuleInitializer]
        public static void Register() => IndexRegistry.Register<MainCharacter, PlayerId, MainCharacterComponent>();
    }
}
