/*
 * Lets native code hand a local form ID back to the ECS world. GetManagedBinding packs the derived
 * class's unmanaged Cdecl entry point into a sequential struct for native code. When native code
 * calls that entry, the raw entity is looked up in the global world and given a
 * LocalDynamicFormComponent holding the ID. The scoped query itself runs only during gameplay
 * levels.
 */
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using OblivionMpCSharpMod.ECS.Components;
using OblivionMpCSharpMod.Interop.Systems;
using OblivionMpCSharpMod.Logging;
using BraviLor.Api.Multiplayer.ECS.Components;
using Friflo.Engine.ECS;

namespace OblivionMpCSharpMod.ECS.Systems;

/// <summary>
/// Materializes server-side placeholder form data into a local form by assigning a local form ID
/// (assigned to entities + their <see cref="LocalDynamicFormComponent"/>).
/// </summary>
/// <typeparam name="TFormComponent">The network-synced form-id holder component, e.g. EnchantedItemFormComponent.</typeparam>
internal abstract class FormMaterializationSystemBase<TFormComponent>
    : NativeScopedQuerySystem<MetadataComponent, LocalDynamicFormComponent, TFormComponent>
    where TFormComponent : unmanaged, IComponent
{
    /// <summary>
    /// Sequential layout keeps the function pointer at a fixed position, so the native side can
    /// read the struct by layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ManagedBinding
    {
        public unsafe delegate* unmanaged[Cdecl]<RawEntity, uint, void> SetFormId;
    }
    
    private readonly OblivionMpEventBus _eventBus;
    
    /// <summary>
    /// Each derived class returns the address of its own static UnmanagedCallersOnly method, which
    /// forwards to SetFormIdFromNative.
    /// </summary>
    protected abstract unsafe delegate* unmanaged[Cdecl]<RawEntity, uint, void> SetFormIdEntry { get; }
    
    protected FormMaterializationSystemBase(OblivionMpEventBus eventBus, ILogger logger) : base(logger)
    {
        _eventBus = eventBus;
    }
    
    /// <summary>
    /// Entry point from native code.
    /// </summary>
    public unsafe ManagedBinding GetManagedBinding()
    {
        return new ManagedBinding()
        {
            SetFormId = SetFormIdEntry
        };
    }
    
    protected static void SetFormIdFromNative(
        RawEntity entity,
        uint formId)
    {
        // Exceptions cannot cross back into the native caller of an UnmanagedCallersOnly method,
        // so any failure is logged here instead.
        try
        {
            // The static entry has no instance, so the world is reached through DI.Instance.
            SetFormId(DI.Instance.World.GetEntityByRawEntity(entity), formId);
        }
        catch (Exception e)
        {
            Logging.Logging.LogException(e, "Setting materialized form ID {FormId:X8} on entity {Entity} failed",
                formId, entity);
        }
    }
    
    internal static void SetFormId(
        Entity entity,
        uint formId)
    {
        // Set adds the component or overwrites an existing one.
        entity.Set(new LocalDynamicFormComponent(formId));
    }
    
    protected override void OnUpdateGroup()
    {
        if (!_eventBus.IsGameplayLevel)
            return;
        
        base.OnUpdateGroup();
    }
}
