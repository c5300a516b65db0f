/*
 * Hands marker occlusion over to the game. The system stores a native binding made of a target and
 * an update function, and on each update it calls that function with the frame's delta time.
 */
using System;
using BraviLor.Api.Attributes;
using OblivionMpCSharpMod.Interop.Systems;
using Friflo.Engine.ECS.Systems;

namespace OblivionMpCSharpMod.ECS.Systems;

internal class MarkerOcclusionSystem : BaseSystem, INativeBindable<MarkerOcclusionSystem.NativeBinding>
{
    private NativeBinding _binding;

    [DeriveNativeBinding]

    public struct NativeBinding
    {
        public unsafe void* Target;

        public unsafe delegate* unmanaged[Cdecl]<void*, float, void> Update;

        public readonly unsafe bool IsValid => Target != null &&
                                               Update != null;

        public readonly void EnsureValid()
        {
            EnsureValid(nameof(NativeBinding));
        }

        public readonly unsafe void EnsureValid(string path)
        {
            if (Target == null) throw new InvalidOperationException($"{path}.Target is null");
            if (Update == null) throw new InvalidOperationException($"{path}.Update is null");
        }
    }

    /// <summary>
    /// Rejects a null target or update function before storing the binding. OnUpdateGroup calls
    /// Update without a check and has no gameplay-level gate, so the binding must be in place
    /// before the first update.
    /// </summary>
    public void BindNative(NativeBinding binding)
    {
        binding.EnsureValid();
        _binding = binding;
    }

    /// <summary>
    /// The game does the occlusion work itself; it is called once per update with the seconds since
    /// the previous one.
    /// </summary>
    protected override unsafe void OnUpdateGroup()
    {
        _binding.Update(_binding.Target, Tick.DeltaTime);
    }
}
