using System;
using System.Runtime.InteropServices;
using BraviLor.Api.Attributes;

namespace OblivionMpCSharpMod.ECS.Registry;

internal partial class TesUeRegistry
{
    #region Native Bindings

    [DeriveNativeBinding]
    public unsafe partial struct NativeBinding
    {
        public required nuint Target;

        public required func* FindBaseId;
        public required func* FindOwner;
    }

    private NativeBinding _binding;

    public void BindNative(NativeBinding binding)
    {
        binding.EnsureValid();

        _binding = binding;
    }

    #endregion

    public ManagedBinding GetManagedBinding()
    {
        return new ManagedBinding
        {
            ManagedTarget = GCHandle.ToIntPtr(GCHandle.Alloc(this))
        };
    }

    public static uint FindBaseId(nint registryPtr, uint refId)
    {
        // Exceptions must not cross into native code, so they are caught here and 0 is returned as
        // the not-found result.
        try
        {
            var handle = GCHandle.FromIntPtr(registryPtr);
            var registry = (TesUeRegistry)handle.Target!;
            {
                // FindBaseId(uint) is not shown; its result is cast to uint for the native caller.
                return (uint)registry.FindBaseId(refId);
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Exception in FindBaseId: {ex}");
            return 0;
        }
    }

    public static nint FindOwner(nint registryPtr, uint refId)
    {
        try
        {
            var handle = GCHandle.FromIntPtr(registryPtr);
            var registry = (TesUeRegistry)handle.Target!;
            {
                return registry.FindOwner(refId);
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Exception in FindOwner: {ex}");
            return 0;
        }
    }

}
