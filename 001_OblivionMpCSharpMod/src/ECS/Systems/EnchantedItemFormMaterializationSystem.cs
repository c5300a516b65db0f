using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using OblivionMpCSharpMod.Interop;
using BraviLor.Relay.Common.Oblivion.ECS.Components;
using Friflo.Engine.ECS;

namespace OblivionMpCSharpMod.ECS.Systems;

/// <summary>
/// Creates local forms from network enchanted item data for entities that don't have a local enchanted item form yet.
/// </summary>
internal sealed class EnchantedItemFormMaterializationSystem : FormMaterializationSystemBase<EnchantedItemFormComponent>
{
    public EnchantedItemFormMaterializationSystem(OblivionMpEventBus eventBus, ILogger logger)
        : base(eventBus, logger)
    {
        // Empty
    }
    
    /// <summary>
    /// Native code calls this through a Cdecl function pointer, so it must be static and take only
    /// unmanaged arguments.
    /// </summary>
    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
    private static void SetFormIdFromNativeEntry(RawEntity entity, uint formId) =>
        SetFormIdFromNative(entity, formId);
    
    /// <summary>
    /// Each concrete system supplies its own entry because an UnmanagedCallersOnly method cannot
    /// live in a generic type.
    /// </summary>
    protected override unsafe delegate* unmanaged[Cdecl]<RawEntity, uint, void> SetFormIdEntry =>
        &SetFormIdFromNativeEntry;
}
