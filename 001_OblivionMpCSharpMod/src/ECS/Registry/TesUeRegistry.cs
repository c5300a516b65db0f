using System;
using System.Runtime.InteropServices;
using BraviLor.Api.Attributes;

namespace OblivionMpCSharpMod.ECS.Registry;

internal partial class TesUeRegistry
{
    

    public void BindNative(NativeBinding binding)
    {
        binding.EnsureValid();
        _binding = binding;
    }
    
    /// <summary>
    /// The handle keeps this registry from being collected while native code holds the pointer.
    /// Each call allocates a new handle.
    /// </summary>
    public ManagedBinding GetManagedBinding()
    {
        return new ManagedBinding
        {
            ManagedTarget = GCHandle.ToIntPtr(GCHandle.Alloc(this))
        };
    }
    
    /// <summary>
    /// Entry point called from native code with the pointer from GetManagedBinding. Every exception
    /// is caught and written out so none reaches the native caller, and 0 is returned on failure.
    /// </summary>
    public static uint FindBaseId(nint registryPtr, uint refId)
    {
        try
        {
            GCHandle handle = GCHandle.FromIntPtr(registryPtr);
            return ((TesUeRegistry)handle.Target).FindBaseId(refId);
        }
        catch (Exception e)
        {
            Console.WriteLine($"Exception in FindBaseId: {e}");
        }

        return 0;
    }

    /// <summary>
    /// Same pattern as FindBaseId; failure returns a zero pointer.
    /// </summary>
    public static nint FindOwner(nint registryPtr, uint refId)
    {
        try
        {
            GCHandle handle = GCHandle.FromIntPtr(registryPtr);
            return ((TesUeRegistry)handle.Target).FindOwner(refId);
        }
        catch (Exception e)
        {
            Console.WriteLine($"Exception in FindOwner: {e}");
        }
        return 0;
    }

    [DeriveNativeBinding]
    public struct NativeBinding
    {
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate uint FindBaseIdHandler(
            nint target,
            uint refId);


        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate nint FindOwnerHandler(
            nint target,
            uint refId);
        public nint Target { get; set; }

        public FindBaseIdHandler FindBaseId { get; set; }

        public FindOwnerHandler FindOwner { get; set; }

        public bool IsValid
        {
            get
            {
                unsafe
                {
                    return Target != 0
                           && FindBaseId != null
                           && FindOwner != null;

                }
            }
        }

        public void EnsureValid()
        {
            EnsureValid(nameof(NativeBinding));
        }

        public void EnsureValid(string path)
        {
            unsafe
            {
                if (Target == 0) throw new InvalidOperationException(path + ".Target is null");
                if (FindBaseId == null) throw new InvalidOperationException(path + ".FindBaseId is null");
                if (FindOwner == null) throw new InvalidOperationException(path + ".FindOwner is null");
            }
        }
    }
}
