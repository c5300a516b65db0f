// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using System.ComponentModel;
using System.Runtime.CompilerServices;
using BraviLor.Api.Idents;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.SDK.Entities;

namespace BraviLor.SDK.Archetypes.Core;

/// <summary>A connected player, the entity its scope lives on; looked up by its player id.</summary>
public readonly struct Player : IArchetypeQueryable, IEntityShape, IIndexed<PlayerId>
{
    private readonly EntityHandle _handle;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public Player(EntityHandle handle)
    {
        _handle = handle;
    }

    public static ComponentSet Components { get; } = ComponentSet.Of<PlayerScopeComponent>();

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
        [ModuleInitializer]
        internal static void Register() => IndexRegistry.Register<Player, PlayerId, PlayerScopeComponent>();
    }
}
