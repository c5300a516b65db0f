using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Friflo.Engine.ECS;
using Microsoft.Extensions.Logging;
using BraviLor.Relay.Common.Oblivion.ECS.Components;

namespace OblivionMpCSharpMod.ECS.Systems;

/// <summary>
/// Spell-specific materialization that exposes an entry point native code can call.
/// </summary>
internal sealed class SpellFormMaterializationSystem : FormMaterializationSystemBase<SpellFormComponent>
{
    public SpellFormMaterializationSystem(OblivionMpEventBus eventBus, ILogger logger) : base(eventBus, logger)
    {
    }

    /// <summary>
    /// Native code calls this with the cdecl convention to assign a game form id to an entity.
    /// </summary>
    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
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
