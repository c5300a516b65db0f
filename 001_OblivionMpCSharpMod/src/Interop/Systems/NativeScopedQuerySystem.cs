/*
 * Runs an ECS query over entities with three unmanaged components and brackets each update for
 * native code: BeginUpdate, then one callback per matching entity with pointers to its three
 * components and the raw entity, then EndUpdate, all receiving the same Target. BindNative must
 * come before the first update, because OnUpdate calls all three function pointers as bound.
 */
using System.Runtime.CompilerServices;
using Friflo.Engine.ECS;
using Friflo.Engine.ECS.Systems;
using Microsoft.Extensions.Logging;
using BraviLor.Api.Attributes;
using BraviLor.Api.Interop;

namespace OblivionMpCSharpMod.Interop.Systems;

#pragma warning disable CS1591 // Missing XML comment
internal class NativeScopedQuerySystem<
    T0,
    T1,
    T2
> : QuerySystem<T0, T1, T2>, INativeBindable<
    NativeScopedQuerySystem<T0, T1, T2>.NativeBinding
>
    where T0 : unmanaged, IComponent
    where T1 : unmanaged, IComponent
    where T2 : unmanaged, IComponent
{
    private readonly ILogger _logger;
    public NativeScopedQuerySystem(ILogger logger)
    {
        _logger = logger;
    }

    private NativeBinding _binding;
    public unsafe void BindNative(NativeBinding binding)
    {
        // All four pointers are checked before storing, so a binding that fails validation leaves
        // the previous one in place.
        binding.EnsureValid();
        _binding = binding;
    }

    protected override unsafe void OnUpdate()
    {
        // Runs even when the query matches no entity, so native code then sees a begin and end
        // with no callbacks between.
        _binding.BeginUpdate(_binding.Target);

        Query.ForEachEntity(
            (ref T0 c0, ref T1 c1, ref T2 c2, Entity entity) =>
            {
                unsafe
                {
                    // Pointers address the stored components, since they come by ref, so native
                    // writes change the ECS data.
                    _binding.Callback(
                        _binding.Target,
                        (T0*)Unsafe.AsPointer(ref c0),
                        (T1*)Unsafe.AsPointer(ref c1),
                        (T2*)Unsafe.AsPointer(ref c2),
                        entity.RawEntity);
                }
            });

        // If a callback throws, this call is skipped for that update, since there is no
        // try/finally.
        _binding.EndUpdate(_binding.Target);
    }

    [DeriveNativeBinding]
    public struct NativeBinding
    {
        public unsafe void* Target;
        public unsafe delegate* unmanaged[Cdecl]<void*, void> BeginUpdate;
        public unsafe delegate* unmanaged[Cdecl]<void*, T0*, T1*, T2*, RawEntity, void> Callback;
        public unsafe delegate* unmanaged[Cdecl]<void*, void> EndUpdate;

        /// <summary>
        /// Requires every pointer; EnsureValid checks them as Target, BeginUpdate, Callback,
        /// EndUpdate and throws for the first one that is null.
        /// </summary>
        public unsafe bool IsValid => Target != null && BeginUpdate != null && Callback != null && EndUpdate != null;

        public void EnsureValid() => EnsureValid("NativeBinding");
        /// <summary>
        /// The path prefixes the message; with the default, a null EndUpdate gives
        /// "NativeBinding.EndUpdate is null".
        /// </summary>
        public unsafe void EnsureValid(string path)
        {
            if (Target == null)
            {
                throw new InvalidOperationException($"{path}.Target is null");
            }
            if (BeginUpdate == null)
            {
                throw new InvalidOperationException($"{path}.BeginUpdate is null");
            }
            if (Callback == null)
            {
                throw new InvalidOperationException($"{path}.Callback is null");
            }
            if (EndUpdate == null)
            {
                throw new InvalidOperationException($"{path}.EndUpdate is null");
            }
        }
    }

}
#pragma warning restore CS1591 // Missing XML comment
