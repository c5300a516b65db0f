/*
 * Specializes the form materialization base for enchanted item forms. It adds a cdecl entry point
 * that native code can call through a function pointer with a raw entity and a form id, and
 * forwards both to SetFormIdFromNative.
 */
using Friflo.Engine.ECS;
using Microsoft.Extensions.Logging;
using OblivionMpCSharpMod.ECS.Components;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Native;
using BraviLor.Relay.Common.Oblivion.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Values;
using System.Runtime.InteropServices;
using OblivionMpCSharpMod.Interop;

namespace OblivionMpCSharpMod.ECS.Systems;

internal sealed class EnchantedItemFormMaterializationSystem(OblivionMpEventBus eventBus, ILogger logger)
    : FormMaterializationSystemBase<EnchantedItemFormComponent>(eventBus, logger) {
    
    [UnmanagedCallersOnly(CallConvs = [typeof(global::System.Runtime.CompilerServices.CallConvCdecl)])]
    private new static void SetFormIdFromNativeEntry(RawEntity entity, uint formId) {
        SetFormIdFromNative(entity, formId);
    }
}
