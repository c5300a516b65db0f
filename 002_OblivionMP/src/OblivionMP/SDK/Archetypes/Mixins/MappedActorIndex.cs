using System.ComponentModel;
using System.Runtime.CompilerServices;
using BraviLor.Api.ECS.Components;
using BraviLor.SDK.Archetypes;

namespace OblivionMP.SDK.Archetypes.Mixins;

/// <summary>
/// Registers the fact every <see cref="IndexQuery{TArchetype, TKey}"/> over this
/// archetype rides — living on the companion means every touch of
/// <see cref="MappedActor"/>/<see cref="MappedActorAccessors"/> links the fact.
/// Generated; regenerate rather than editing.
/// </summary>
[EditorBrowsable(EditorBrowsableState.Never)]
internal static class MappedActorIndex
{
    /// <summary>Registered at module init — runs once per process.</summary>
    [ModuleInitializer]
    public static void Register()
    {
        // Keys the MappedActor index by the nint GameObject in MappingComponent<nint>, so index
        // queries can go from a pawn pointer to its entity.
        IndexRegistry.Register<MappedActor, nint, MappingComponent<nint>>();
    }
}
