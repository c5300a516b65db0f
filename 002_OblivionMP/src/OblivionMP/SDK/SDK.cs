/*
 * Static facade whose members are all marked obsolete. Each property resolves its service from the
 * global DI.Instance container on every access and does not cache the result.
 */
using DryIoc;
using OblivionMP.SDK.Api;
using OblivionMpCSharpMod;
using BraviLor.Api.DI;
using BraviLor.Api.Idents;
using BraviLor.Api.Multiplayer.ECS.Archetypes;

namespace OblivionMP.SDK;

// Deprecated: prefer constructor injection.
[Obsolete("Inject your dependencies instead.")]
public static class SDK
{
    [Obsolete("Use constructor injection in [Service] classes instead.")]
    public static DependencyContainerBase Services => DI.Instance;

    [Obsolete("Use IInput instead.")]
    public static IInputApi Input => DI.Instance.Container.Resolve<IInputApi>();

    [Obsolete("Use IPlayers, IItems and IEntities instead.")]
    public static IOblivionSyncApi Sync => DI.Instance.Container.Resolve<IOblivionSyncApi>();

    [Obsolete("Use IMarkers instead.")]
    public static IMarkerApi Markers => DI.Instance.Container.Resolve<IMarkerApi>();

    [Obsolete("Use IUserInterface instead.")]
    public static IOblivionGameMessageApi GameMessage => DI.Instance.Container.Resolve<IOblivionGameMessageApi>();

    [Obsolete("Use [Extends] instead.")]
    public static class Archetypes
    {
        [Obsolete("Use [Extends] on the Player archetype instead.")]
        public static ArchetypeId GlobalPlayerArchetype =>
            DI.Instance.Container.Resolve<DefaultPlayerArchetypeRegistration>().PlayerArchetype;

        [Obsolete("Use [Extends] on the MainCharacter archetype instead.")]
        public static ArchetypeId MainCharacterArchetype => DI.Instance.OblivionArchetypes.MainCharacterArchetype;

        [Obsolete("Use [Extends] on the DroppedItem archetype instead.")]
        public static ArchetypeId DroppedItemArchetype => DI.Instance.OblivionArchetypes.DroppedItemArchetype;
    }
}
