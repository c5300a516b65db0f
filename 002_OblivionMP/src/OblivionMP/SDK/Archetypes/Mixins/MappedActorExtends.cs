using System.ComponentModel;
using System.Runtime.CompilerServices;
using BraviLor.SDK.Archetypes;
using OblivionMP.SDK.Common.Archetypes;

namespace OblivionMP.SDK.Archetypes.Mixins;

/// <summary>
/// Extension registrations from the <c>ArchetypeDef</c>s — code, not data;
/// the cross-type shape is reachable only through the abstract
/// base. Generated; regenerate rather than editing.
/// </summary>
[EditorBrowsable(EditorBrowsableState.Never)]
internal static class MappedActorExtends
{
    /// <summary>Registered at module init — runs once per process.</summary>
    [ModuleInitializer]
    public static void Register()
    {
        // MainCharacter, Npc and Furniture all gain MappedActor, and each has its own OnX get_Pawn
        // class below. Adding an archetype here needs a matching accessor class.
        ArchetypeRegistry.Extend(typeof(MainCharacter), typeof(MappedActor), MappedActorAccessors.Components);
        ArchetypeRegistry.Extend(typeof(Npc), typeof(MappedActor), MappedActorAccessors.Components);
        ArchetypeRegistry.Extend(typeof(Furniture), typeof(MappedActor), MappedActorAccessors.Components);
    }
}
