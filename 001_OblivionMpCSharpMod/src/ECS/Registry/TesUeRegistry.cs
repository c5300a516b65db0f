using System;
using System.Runtime.InteropServices;
using BraviLor.Api.Attributes;

namespace OblivionMpCSharpMod.ECS.Registry;

/// <summary>
/// The game's lookups of its references (the game's objects by reference id): the base form a
/// reference was made from, and the actor that owns it. Managed code asks through the game's
/// binding; native code that only holds the managed handle asks through the static entry points.
/// </summary>
internal class TesUeRegistry
{
    private NativeBinding _binding;

    /// <summary>
    /// Validated before storing, so an incomplete binding throws and leaves the previous one in
    /// place.
    /// </summary>
    public void BindNative(NativeBinding binding)
    {
        binding.EnsureValid();
        _binding = binding;
    }

    /// <summary>The base form of the reference; 0 when the game knows no such reference.</summary>
    public unsafe uint FindBaseId(uint refId) => _binding.FindBaseId(_binding.Target, refId);

    /// <summary>The actor (pawn) that owns the reference; zero when none is loaded.</summary>
    public unsafe nint FindOwner(uint refId) => _binding.FindOwner(_binding.Target, refId);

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
    /// is caught and written out so none reaches the native caller, and 0 is returned on failure,
    /// the same as not found.
    /// </summary>
    public static uint FindBaseId(nint registryPtr, uint refId)
    {
        try
        {
            GCHandle handle = GCHandle.FromIntPtr(registryPtr);
            return ((TesUeRegistry)handle.Target!).FindBaseId(refId);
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
            return ((TesUeRegistry)handle.Target!).FindOwner(refId);
        }
        catch (Exception e)
        {
            Console.WriteLine($"Exception in FindOwner: {e}");
        }
        return 0;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct ManagedBinding
    {
        public nint ManagedTarget;
    }

    /// <summary>
    /// The game's lookups; the target is handed back as the first argument of each.
    /// </summary>
    [DeriveNativeBinding]
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct NativeBinding
    {
        public void* Target;

        /// <summary>(target, refId) → base form id, 0 when unknown.</summary>
        public delegate* unmanaged[Cdecl]<void*, uint, uint> FindBaseId;

        /// <summary>(target, refId) → owning actor, zero when none.</summary>
        public delegate* unmanaged[Cdecl]<void*, uint, nint> FindOwner;

        public readonly bool IsValid => Target != null && FindBaseId != null && FindOwner != null;

        public readonly void EnsureValid() => EnsureValid(nameof(NativeBinding));

        public readonly void EnsureValid(string path)
        {
            if (Target == null) throw new InvalidOperationException(path + ".Target is null");
            if (FindBaseId == null) throw new InvalidOperationException(path + ".FindBaseId is null");
            if (FindOwner == null) throw new InvalidOperationException(path + ".FindOwner is null");
        }
    }
}
