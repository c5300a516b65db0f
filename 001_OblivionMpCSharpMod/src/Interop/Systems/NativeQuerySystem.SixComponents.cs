/*
 * Runs an ECS query over entities carrying six unmanaged components and, on each update, passes
 * native code the bound Target, a pointer to each of the six components and the raw entity, once
 * per matching entity. BindNative must be called before updates begin, as OnUpdate calls the
 * stored callback as bound. The pointers refer to the components in place, so changes made through
 * them stay in the ECS.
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
    T3,
    T4,
    T5
> : QuerySystem<T0, T1, T2, T3, T4, T5>, INativeBindable<
    NativeQuerySystem<T0, T1, T2, T3, T4, T5>.NativeBinding
>
    where T0 : unmanaged, IComponent
    where T1 : unmanaged, IComponent
    where T2 : unmanaged, IComponent
    where T3 : unmanaged, IComponent
    where T4 : unmanaged, IComponent
    where T5 : unmanaged, IComponent
{
    private readonly ILogger _logger;
    public NativeQuerySystem(ILogger logger)
    {
        _logger = logger;
    }

    private NativeBinding _binding;
    public unsafe void BindNative(NativeBinding binding)
    {
        // Throwing before the assignment keeps an invalid binding from replacing a valid one.
        binding.EnsureValid();
        _binding = binding;
    }

    protected override void OnUpdate()
    {
        // The ref parameters make Unsafe.AsPointer return the addresses of the stored components,
        // not copies.
        Query.ForEachEntity(
            (ref T0 c0, ref T1 c1, ref T2 c2, ref T3 c3, ref T4 c4, ref T5 c5, Entity entity) =>
            {
                unsafe
                {
                    // The pointer casts follow the callback's parameter order, T0 through T5, then
                    // the raw entity last.
                    _binding.Callback(
                        _binding.Target,
                        (T0*)Unsafe.AsPointer(ref c0),
                        (T1*)Unsafe.AsPointer(ref c1),
                        (T2*)Unsafe.AsPointer(ref c2),
                        (T3*)Unsafe.AsPointer(ref c3),
                        (T4*)Unsafe.AsPointer(ref c4),
                        (T5*)Unsafe.AsPointer(ref c5),
                        entity.RawEntity);
                }
            });
    }

    [DeriveNativeBinding]
    public struct NativeBinding
    {
        public unsafe void* Target;
        public unsafe delegate* unmanaged[Cdecl]<void*, T0*, T1*, T2*, T3*, T4*, T5*, RawEntity, void> Callback;

        /// <summary>
        /// True only when both pointers are non-null, the same two that EnsureValid checks.
        /// </summary>
        public unsafe bool IsValid => Target != null && Callback != null;

        public void EnsureValid() => EnsureValid("NativeBinding");
        /// <summary>
        /// The path names the binding in the message; the default gives, for example,
        /// "NativeBinding.Target is null".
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
