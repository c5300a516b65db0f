/*
 * Runs the native query pass over entities with metadata, a pawn mapping, a character identity and
 * its local counterpart, and skips the whole group update unless the event bus reports a gameplay
 * level.
 */
using BraviLor.Api.ECS.Components;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Components;
using Microsoft.Extensions.Logging;
using OblivionMpCSharpMod.ECS.Components;
using OblivionMpCSharpMod.Interop.Systems;

namespace OblivionMpCSharpMod.ECS.Systems;

internal class CharacterIdentitySyncSystem : NativeQuerySystem<MetadataComponent,
    MappingComponent<nint>,
    CharacterIdentityComponent,
    LocalCharacterIdentityComponent> {
    private readonly OblivionMpEventBus _eventBus;

    public CharacterIdentitySyncSystem(OblivionMpEventBus eventBus, ILogger logger) : base(logger) {
        _eventBus = eventBus;
    }

    protected override void OnUpdateGroup() {
        if (_eventBus.IsGameplayLevel)
            base.OnUpdateGroup();
    }
}
