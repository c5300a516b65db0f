/*
 * Runs an ECS query over entities with four unmanaged components and, each update, calls the bound
 * native callback once per matching entity with Target, a pointer to each component and the raw
 * entity. BindNative has to come first, since OnUpdate calls the stored callback as bound. Writes
 * through the pointers land in the ECS components directly.
 */
using System.Runtime.CompilerServices;
using Friflo.Engine.ECS;
using Friflo.Engine.ECS.Systems;
using Microsoft.Extensions.Logging;
using BraviLor.Api.Attributes;
using BraviLor.Api.Interop;

namespace OblivionMpCSharpMod.Interop.Systems;

#pragma warning disable CS1591 // Missing XML comment
internal class NativeQuerySystem<
    T0,
    T1,
    T2,
    T3
> : QuerySystem<T0, T1, T2, T3>, INativeBindable<
    NativeQuerySystem<T0, T1, T2, T3>.NativeBinding
>
    where T0 : unmanaged, IComponent
    where T1 : unmanaged, IComponent
    where T2 : unmanaged, IComponent
    where T3 : unmanaged, IComponent
{
    private readonly ILogger _logger;
    public NativeQuerySystem(ILogger logger)
    {
        _logger = logger;
    }

    private NativeBinding _binding;
    public unsafe void BindNative(NativeBinding binding)
    {
        // A binding that fails validation throws here, before it can replace the stored one.
        binding.EnsureValid();
        _binding = binding;
    }

    protected override void OnUpdate()
    {
        // The components come by ref, so the pointers taken below address the stored components
        // rather than copies.
        Query.ForEachEntity(
            (ref T0 c0, ref T1 c1, ref T2 c2, ref T3 c3, Entity entity) =>
            {
                unsafe
                {
                    // Called once per entity the query matches; with no matches the native side is
                    // not called at all.
                    _binding.Callback(
                        _binding.Target,
                        (T0*)Unsafe.AsPointer(ref c0),
                        (T1*)Unsafe.AsPointer(ref c1),
                        (T2*)Unsafe.AsPointer(ref c2),
                        (T3*)Unsafe.AsPointer(ref c3),
                        entity.RawEntity);
                }
            });
    }

    [DeriveNativeBinding]
    public struct NativeBinding
    {
        public unsafe void* Target;
        public unsafe delegate* unmanaged[Cdecl]<void*, T0*, T1*, T2*, T3*, RawEntity, void> Callback;

        /// <summary>
        /// Requires both Target and Callback; EnsureValid tests them in that order.
        /// </summary>
        public unsafe bool IsValid => Target != null && Callback != null;

        public void EnsureValid() => EnsureValid("NativeBinding");
        /// <summary>
        /// With the default path, a null Callback gives the message "NativeBinding.Callback is
        /// null".
        /// </summary>
        public unsafe void EnsureValid(string path)
        {
            if (Target == null)
            {
                throw new InvalidOperationException($"{path}.Target is null");
            }

            if (Callback == null)
            {
                throw new InvalidOperationException($"{path}.Callback is null");
            }
        }
    }

}
#pragma warning restore CS1591 // Missing XML comment
