/*
 * Runs the native query over entities with metadata and a default script policy. It has no
 * gameplay-level gate, so it runs on every update.
 */
using Friflo.Engine.ECS;
using Friflo.Engine.ECS.Systems;
using Microsoft.Extensions.Logging;
using OblivionMpCSharpMod.Interop.Systems;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Components;

namespace OblivionMpCSharpMod.ECS.Systems;

internal class ScriptPolicyDefaultSyncSystem : NativeQuerySystem<MetadataComponent, ScriptPolicyDefaultComponent>
{
    public ScriptPolicyDefaultSyncSystem(ILogger logger) : base(logger)
    {
    }
}
