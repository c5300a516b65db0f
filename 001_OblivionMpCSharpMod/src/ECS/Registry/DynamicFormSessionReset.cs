using Friflo.Engine.ECS;
using Microsoft.Extensions.Logging;
using OblivionMpCSharpMod.ECS.Components;
using OblivionMpCSharpMod.Interop.Systems;
using BraviLor.Api.Attributes;
using BraviLor.Api.ECS.Worlds;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace OblivionMpCSharpMod.ECS.Registry;

/// <summary>
/// Clears local form ids of dynamic form entities when the native game reports a session reset.
/// </summary>
internal class DynamicFormSessionReset(Store world, ILogger logger)
    : INativeBindable<DynamicFormSessionReset.NativeBinding>
{
    /// <summary>
    /// Invoked from native code through a cdecl function pointer; it reaches the instance through
    /// DI because the callback is static.
    /// </summary>
    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
    private static void OnTesSessionReset() => DI.Instance.DynamicFormSessionReset.ResetFormIds();

    /// <summary>
    /// Nothing is kept: the game only needs the reset callback, which it keeps and calls on every
    /// session reset (a new game or a load), when the form ids it made at run time stop meaning
    /// anything.
    /// </summary>
    public unsafe void BindNative(NativeBinding binding)
    {
        binding.EnsureValid();
        binding.RegisterTesSessionReset(binding.Target, &OnTesSessionReset);
    }

    private void ResetFormIds()
    {
        var count = 0;
        // The query is copied to a list first because AddComponent on each entity is a structural
        // write during iteration.
        foreach (var entity in world.Query<LocalDynamicFormComponent>().Entities.ToEntityList())
        {
            var component = entity.GetComponent<LocalDynamicFormComponent>();
            // Entities already at 0 and not mid-materialization are skipped, so only changed
            // entities are written and counted.
            if (component.FormId == 0 && !component.IsMaterializationInProgress) continue;

            component.FormId = 0;
            component.IsMaterializationInProgress = false;
            // The component is a copy; AddComponent writes it back onto the entity.
            entity.AddComponent(ref component);
            count++;
        }

        if (count > 0)
            logger.LogInformation("TES session reset: forgot the form IDs of {Count} dynamic form entities", count);
    }

    [DeriveNativeBinding]
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct NativeBinding
    {
        public void* Target;
        public delegate* unmanaged[Cdecl]<void*, delegate* unmanaged[Cdecl]<void>, void> RegisterTesSessionReset;

        // The half the binding generator would derive, written by hand.
        public readonly bool IsValid => Target != null && RegisterTesSessionReset != null;

        public readonly void EnsureValid() => EnsureValid(nameof(NativeBinding));

        public readonly void EnsureValid(string path)
        {
            if (Target == null) throw new InvalidOperationException($"{path}.{nameof(Target)} is null");
            if (RegisterTesSessionReset == null) throw new InvalidOperationException($"{path}.{nameof(RegisterTesSessionReset)} is null");
        }
    }
}
