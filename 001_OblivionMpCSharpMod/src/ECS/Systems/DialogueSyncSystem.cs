/*
 * Runs the native query pass over entities with metadata and a dialogue component, skipping the
 * whole group update unless the event bus reports a gameplay level.
 */
using Microsoft.Extensions.Logging;
using OblivionMpCSharpMod.ECS.Components;
using OblivionMpCSharpMod.Interop.Systems;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Components;

namespace OblivionMpCSharpMod.ECS.Systems;

internal class DialogueSyncSystem : NativeQuerySystem<MetadataComponent,
    DialogueComponent> {
    private readonly OblivionMpEventBus _eventBus;

    public DialogueSyncSystem(OblivionMpEventBus eventBus, ILogger logger) : base(logger) {
        _eventBus = eventBus;
    }

    protected override void OnUpdateGroup() {
        if (_eventBus.IsGameplayLevel)
            base.OnUpdateGroup();
    }
}
