using Microsoft.Extensions.Logging;
using OblivionMpCSharpMod.ECS.Components;
using OblivionMpCSharpMod.Interop.Systems;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Components;

namespace OblivionMpCSharpMod.ECS.Systems;

/// <summary>
/// Passes dropped-item extra data and stack count to native code, during gameplay levels only.
/// </summary>
internal class DroppedItemExtraDataSyncSystem : NativeQuerySystem<MetadataComponent,
    LocalRefIdComponent,
    DroppedItemExtraDataComponent,
    StackCountComponent> {
    private readonly OblivionMpEventBus _eventBus;

    public DroppedItemExtraDataSyncSystem(OblivionMpEventBus eventBus, ILogger logger) : base(logger) {
        _eventBus = eventBus;
    }

    protected override void OnUpdateGroup() {
        if (_eventBus.IsGameplayLevel)
            base.OnUpdateGroup();
    }
}
