/*
 * Runs the native query over entities that carry metadata, a native mapping, interpolated and
 * current animation movement, animation state and local animation data; the only behaviour added
 * here is a check on the level type.
 */
using OblivionMpCSharpMod.Interop.Systems;
using BraviLor.Api.ECS.Components;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Api.Multiplayer.ECS.Values;
using BraviLor.Relay.Common.Oblivion.ECS.Components;
using Microsoft.Extensions.Logging;
using Friflo.Engine.ECS;
using BraviLor.Api.Mapping.Events;
using OblivionMpCSharpMod.ECS.Entities;
using OblivionMpCSharpMod.ECS.Components;

namespace OblivionMpCSharpMod.ECS.Systems;

internal class AnimationSyncSystem : NativeQuerySystem<
    MetadataComponent,
    MappingComponent<nint>,
    LocalInterpolationComponent<AnimationMovementComponent>,
    AnimationMovementComponent,
    AnimationStateComponent,
    LocalAnimationComponent>
{
    private readonly OblivionMpEventBus _eventBus;

    public AnimationSyncSystem(OblivionMpEventBus eventBus, ILogger logger) : base(logger)
    {
        _eventBus = eventBus;
    }

    protected override void OnUpdateGroup()
    {
        // Outside a gameplay level the whole update group, including the base query, is skipped.
        if (_eventBus.IsGameplayLevel) {
            base.OnUpdateGroup();
        }
    }
}
