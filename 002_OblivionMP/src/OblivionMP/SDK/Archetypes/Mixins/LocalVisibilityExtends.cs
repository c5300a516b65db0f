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
internal static class LocalVisibilityExtends
{
    /// <summary>Registered at module init — runs once per process.</summary>
    [ModuleInitializer]
    public static void Register()
    {
        // Only MainCharacter gets the local-visibility extension here. Other archetypes need their
        // own Extend call before they can be viewed as LocalVisibility.
        ArchetypeRegistry.Extend(typeof(MainCharacter), typeof(LocalVisibility), LocalVisibilityAccessors.Components);
    }
}
