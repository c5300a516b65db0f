/*
 * Lets native code report the game form ID it created for an entity, and records that ID on the
 * entity as a LocalDynamicFormComponent. GetManagedBinding hands native code a struct holding the
 * unmanaged entry point that derived classes supply. The native call resolves the raw entity in
 * the DI world and stores the ID. The native query runs only during a gameplay level.
 */
using System.Runtime.InteropServices;
using Friflo.Engine.ECS;
using Microsoft.Extensions.Logging;
using OblivionMpCSharpMod.ECS.Components;
using OblivionMpCSharpMod.GameEvents;
using OblivionMpCSharpMod.Interop.Callbacks.Managed;
using OblivionMpCSharpMod.Interop.Systems;
using OblivionMpCSharpMod.Logging;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Components;
using static OblivionMpCSharpMod.Logging.Logging;

namespace OblivionMpCSharpMod.ECS.Systems;

/// <summary>
///     Base for systems that materialize dynamically created forms; the resulting game form ID is recorded on the entity
///     as a <see cref="LocalDynamicFormComponent"/>. Runs only during gameplay.
/// </summary>
internal abstract class FormMaterializationSystemBase<TFormComponent>(
    OblivionMpEventBus eventBus,
    ILogger logger
)
    : NativeScopedQuerySystem<MetadataComponent, LocalDynamicFormComponent, TFormComponent>(logger)
    where TFormComponent : unmanaged, IComponent
{
    protected override void OnUpdateGroup()
    {
        // Outside a gameplay level the base update is skipped, so no entity in the query is
        // processed that frame.
        if (!eventBus.IsGameplayLevel)
        {
            return;
        }

        base.OnUpdateGroup();
    }

    /// <summary>
    /// Derived types return their Cdecl entry point here, and GetManagedBinding copies it into the
    /// binding struct.
    /// </summary>
    protected abstract unsafe delegate* unmanaged[Cdecl]<RawEntity, uint, void> SetFormIdEntry { get; }

    public unsafe ManagedBinding GetManagedBinding()
        => new() { SetFormId = SetFormIdEntry };

    protected static void SetFormIdFromNative(RawEntity entity, uint formId)
    {
        // An exception cannot pass back into the native caller, so failures are caught and logged,
        // with the form ID in hex.
        try
        {
            SetFormId(DI.Instance.World.GetEntityByRawEntity(entity), formId);
        }
        catch (Exception e)
        {
            LogException(e, "Setting materialized form ID {FormId:X8} on entity {Entity} failed",
                formId, entity);
        }
    }

    internal static void SetFormId(Entity entity, uint formId)
    {
        entity.Set(new LocalDynamicFormComponent(formId));
    }

    /// <summary>
    /// Sequential layout keeps the pointer at a fixed offset for the native side that reads the
    /// struct.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ManagedBinding
    {
        public unsafe delegate* unmanaged[Cdecl]<RawEntity, uint, void> SetFormId;
    }
}
