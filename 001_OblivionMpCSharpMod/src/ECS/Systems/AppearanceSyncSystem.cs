/*
 * Runs the native query over entities that carry metadata, a native mapping, and networked and
 * local appearance data, adding only a check on the level.
 */
using OblivionMpCSharpMod.Interop.Systems;
using BraviLor.Api.ECS.Components;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Components;
using OblivionMpCSharpMod.ECS.Entities;
using Microsoft.Extensions.Logging;
using Friflo.Engine.ECS;
using BraviLor.Api.Mapping.Events;
using OblivionMpCSharpMod.ECS.Components;

namespace OblivionMpCSharpMod.ECS.Systems;

internal class AppearanceSyncSystem : NativeQuerySystem<
    MetadataComponent,
    MappingComponent<nint>,
    AppearanceComponent,
    LocalAppearanceComponent>
{
    private readonly OblivionMpEventBus _eventBus;

    public AppearanceSyncSystem(OblivionMpEventBus eventBus, ILogger logger) : base(logger)
    {
        _eventBus = eventBus;
    }

    protected override void OnUpdateGroup()
    {
        // Outside a gameplay level the base update group, and with it the whole query, does not
        // run.
        if (_eventBus.IsGameplayLevel)
        {
            base.OnUpdateGroup();
        }
    }
}
