// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using BraviLor.Api.ECS.Registry;
using BraviLor.Api.Idents;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.SDK.Archetypes;

namespace BraviLor.Api.Multiplayer.ECS.Archetypes;

/// <summary>
/// The archetype of a scope's entity: its metadata, the scope's marker and the components the game
/// registered for the scope. It is bound to the scope's name, by which the relay names it.
/// </summary>
public abstract class ScopeArchetypeRegistration(IScopeComponentRegistry components, string scope) : IArchetypeRegistration
{
    public ArchetypeId Archetype { get; private set; }

    public void Register(IArchetypeRegistry world)
    {
        var archetype = new ArchetypeBuilder().Add<MetadataComponent>();
        AddScope(archetype);
        components.AddTo(archetype);
        Archetype = world.RegisterArchetype(archetype);
        ShapeArchetypes.Bind(scope, Archetype);
    }

    /// <summary>Cells and the world have no marker of their own.</summary>
    protected virtual void AddScope(ArchetypeBuilder archetype)
    {
    }
}

public class DefaultAreaArchetypeRegistration(IAreaComponentRegistry components) : ScopeArchetypeRegistration(components, "Area")
{
    protected override void AddScope(ArchetypeBuilder archetype) => archetype.Add<AreaScopeComponent>();
}

public class DefaultPlayerArchetypeRegistration(IPlayerComponentRegistry components) : ScopeArchetypeRegistration(components, "Player")
{
    public ArchetypeId PlayerArchetype => Archetype;

    protected override void AddScope(ArchetypeBuilder archetype) => archetype.Add<PlayerScopeComponent>();
}

public class DefaultCellArchetypeRegistration(ICellComponentRegistry components) : ScopeArchetypeRegistration(components, "Cell");

public class DefaultWorldArchetypeRegistration(IWorldComponentRegistry components) : ScopeArchetypeRegistration(components, "World");
