using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Friflo.Engine.ECS;
using BraviLor.Relay.Common.Oblivion.ECS.Components;
using Microsoft.Extensions.Logging;

namespace OblivionMpCSharpMod.ECS.Systems;

/// <summary>Client FormIDs for spawned ALCH records.</summary>
internal sealed class AlchemyFormMaterializationSystem : FormMaterializationSystemBase<AlchemyFormComponent>
{
    public AlchemyFormMaterializationSystem(OblivionMpEventBus eventBus, ILogger logger)
        : base(eventBus, logger)
    {
    }

    /// <summary>
    /// Native entry point invoked with the cdecl convention; it forwards the form id the game
    /// assigns to a spawned record.
    /// </summary>
    [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvCdecl) })]
    private static void SetFormIdFromNativeEntry(RawEntity entity, uint formId)
    {
        SetFormIdFromNative(entity, formId);
    }

    /// <summary>
    /// An UnmanagedCallersOnly method cannot live in the generic base, so this class hands over its
    /// own entry.
    /// </summary>
    protected override unsafe delegate* unmanaged[Cdecl]<RawEntity, uint, void> SetFormIdEntry =>
        &SetFormIdFromNativeEntry;
}
