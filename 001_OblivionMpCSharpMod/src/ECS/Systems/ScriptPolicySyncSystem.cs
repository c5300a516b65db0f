using OblivionMpCSharpMod.ECS.Values;
using BraviLor.Api.Attributes;
using OblivionMpCSharpMod.Interop.Systems;
using System;
using Friflo.Engine.ECS;
using Friflo.Engine.ECS.Systems;
using Microsoft.Extensions.Logging;
using OblivionMpCSharpMod.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Components;

namespace OblivionMpCSharpMod.ECS.Systems;

/// <summary>
/// Holds a buffer of script policy overrides and the native hook that receives them as a pointer
/// and a count.
/// </summary>
internal class ScriptPolicySyncSystem : QuerySystem<LocalRefIdComponent, ScriptPolicyComponent>, INativeBindable<ScriptPolicySyncSystem.NativeBinding>
{
    private readonly ILogger _logger;
    private NativeBinding _binding;
    private ScriptPolicyOverride[] _overrides;

    [DeriveNativeBinding]

    public struct NativeBinding
    {
        public unsafe void* Target;

        /// <summary>
        /// Native callback that takes the target, an override array and the number of entries in
        /// that array.
        /// </summary>
        public unsafe delegate* unmanaged[Cdecl]<void*, ScriptPolicyOverride*, int, void> SetOverrides;

        public readonly unsafe bool IsValid => Target != null &&
                                               SetOverrides != null;

        public readonly void EnsureValid()
        {
            EnsureValid(nameof(NativeBinding));
        }

        public readonly unsafe void EnsureValid(string path)
        {
            if (Target == null) throw new InvalidOperationException($"{path}.Target is null");
            if (SetOverrides == null) throw new InvalidOperationException($"{path}.SetOverrides is null");
        }
    }

    public ScriptPolicySyncSystem(ILogger logger)
    {
        _logger = logger;
        // Fixed buffer of 64 overrides, allocated once and reused.
        _overrides = new ScriptPolicyOverride[64];
    }

    public void BindNative(NativeBinding binding)
    {
        binding.EnsureValid();
        _binding = binding;
    }
}
