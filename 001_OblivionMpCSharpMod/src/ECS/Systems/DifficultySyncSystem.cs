/*
 * Runs the native query pass over entities with metadata and a difficulty component, with no
 * gameplay-level gate.
 */
using Microsoft.Extensions.Logging;
using OblivionMpCSharpMod.ECS.Components;
using OblivionMpCSharpMod.Interop.Systems;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Components;

namespace OblivionMpCSharpMod.ECS.Systems;

internal class DifficultySyncSystem : NativeQuerySystem<MetadataComponent,
    DifficultyComponent> {
    public DifficultySyncSystem(ILogger logger) : base(logger) { }
}
