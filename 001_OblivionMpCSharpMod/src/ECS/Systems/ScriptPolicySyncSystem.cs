/*
 * Sends per-object script policy overrides to the game. On each update it walks every entity that
 * has a local ref id and a script policy. It packs the ref id and policy pairs into a reused array
 * of 64 and passes the array and the count to the native SetOverrides function bound through
 * BindNative.
 */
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

internal class ScriptPolicySyncSystem : QuerySystem<LocalRefIdComponent, ScriptPolicyComponent>, INativeBindable<ScriptPolicySyncSystem.NativeBinding>
{
    private readonly ILogger _logger;
    private NativeBinding _binding;
    /// <summary>
    /// Fixed buffer reused on every update. Slots past count keep values from earlier updates, but
    /// the native side is only given count.
    /// </summary>
    private ScriptPolicyOverride[] _overrides;

    [DeriveNativeBinding]

    public struct NativeBinding
    {
        public unsafe void* Target;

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
        _overrides = new ScriptPolicyOverride[64];
    }

    /// <summary>
    /// Rejects a null target or function before storing the binding. OnUpdate calls SetOverrides
    /// without a check, so binding must come before the first update.
    /// </summary>
    public void BindNative(NativeBinding binding)
    {
        binding.EnsureValid();
        _binding = binding;
    }

    /// <summary>
    /// The game gets the whole set every update and applies it at once, so an override the server
    /// dropped stops applying on the next update. Entities with no game object here (ref id 0) have
    /// nothing to apply to and are left out; overrides past the buffer's 64 are dropped and logged.
    /// </summary>
    protected override unsafe void OnUpdate()
    {
        var count = 0;
        var dropped = 0;
        Query.ForEachEntity((ref LocalRefIdComponent refId, ref ScriptPolicyComponent policy, Entity _) =>
        {
            if (refId.RefId == 0)
            {
                return;
            }

            // Once the buffer is full, remaining entities are only counted. For example, 70
            // qualifying entities send 64 overrides and leave dropped at 6.
            if (count == _overrides.Length)
            {
                dropped++;
                return;
            }

            _overrides[count++] = new ScriptPolicyOverride { RefId = refId.RefId, Policy = policy.Policy };
        });

        if (dropped > 0)
        {
            _logger.LogWarning("{Dropped} script policy override(s) past the first {Count} were not sent to the game",
                dropped, _overrides.Length);
        }

        // The call is made even when count is 0. The array is pinned only for the duration of the
        // call.
        fixed (ScriptPolicyOverride* overrides = _overrides)
        {
            _binding.SetOverrides(_binding.Target, overrides, count);
        }
    }
}
