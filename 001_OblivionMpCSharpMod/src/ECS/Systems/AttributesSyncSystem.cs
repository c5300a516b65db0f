/*
 * Runs the native query over entities that carry metadata, a native mapping, and social, skill and
 * effects attributes; it adds only a check on the level.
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

namespace OblivionMpCSharpMod.ECS.Systems;

internal class AttributesSyncSystem : NativeQuerySystem<
    MetadataComponent,
    MappingComponent<nint>,
    SocialAttributesComponent,
    SkillAttributesComponent,
    EffectsAttributesComponent>
{
    private readonly OblivionMpEventBus _eventBus;

    public AttributesSyncSystem(OblivionMpEventBus eventBus, ILogger logger) : base(logger)
    {
        _eventBus = eventBus;
    }

    protected override void OnUpdateGroup()
    {
        // Outside a gameplay level the base update group is skipped, so no attribute sync happens.
        if (_eventBus.IsGameplayLevel) {
            base.OnUpdateGroup();
        }
    }
}
