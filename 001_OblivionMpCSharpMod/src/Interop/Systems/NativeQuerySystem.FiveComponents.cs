/*
 * Runs an ECS query over entities holding five unmanaged components and, on each update, hands
 * native code a pointer to each component plus the raw entity through a bound callback. BindNative
 * must run before the first update, because OnUpdate calls the stored callback as bound. The
 * pointers address the stored components themselves, so native writes through them change the ECS
 * data.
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
    T4
> : QuerySystem<T0, T1, T2, T3, T4>, INativeBindable<
    NativeQuerySystem<T0, T1, T2, T3, T4>.NativeBinding
>
    where T0 : unmanaged, IComponent
    where T1 : unmanaged, IComponent
    where T2 : unmanaged, IComponent
    where T3 : unmanaged, IComponent
    where T4 : unmanaged, IComponent
{
    private readonly ILogger _logger;
    public NativeQuerySystem(ILogger logger)
    {
        _logger = logger;
    }

    private NativeBinding _binding;
    public unsafe void BindNative(NativeBinding binding)
    {
        // Validating before storing means a binding with a null pointer throws and leaves the
        // previous binding in place.
        binding.EnsureValid();
        _binding = binding;
    }

    protected override void OnUpdate()
    {
        // Each component arrives by ref, so Unsafe.AsPointer yields the address of the stored
        // value, not a copy.
        Query.ForEachEntity(
            (ref T0 c0, ref T1 c1, ref T2 c2, ref T3 c3, ref T4 c4, Entity entity) =>
            {
                unsafe
                {
                    // Target is passed back unchanged on every call, so native code can find its
                    // own state.
                    _binding.Callback(
                        _binding.Target,
                        (T0*)Unsafe.AsPointer(ref c0),
                        (T1*)Unsafe.AsPointer(ref c1),
                        (T2*)Unsafe.AsPointer(ref c2),
                        (T3*)Unsafe.AsPointer(ref c3),
                        (T4*)Unsafe.AsPointer(ref c4),
                        entity.RawEntity);
                }
            });
    }

    [DeriveNativeBinding]
    public struct NativeBinding
    {
        public unsafe void* Target;
        public unsafe delegate* unmanaged[Cdecl]<void*, T0*, T1*, T2*, T3*, T4*, RawEntity, void> Callback;

        /// <summary>
        /// True only when both pointers are set; EnsureValid checks the same two and throws for the
        /// first null one.
        /// </summary>
        public unsafe bool IsValid => Target != null && Callback != null;

        public void EnsureValid() => EnsureValid("NativeBinding");
        /// <summary>
        /// The path prefixes the message; with the default it reads "NativeBinding.Target is null".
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
