using System.Runtime.InteropServices;
using Friflo.Engine.ECS.Query;
using Friflo.Engine.ECS.Systems;
using OblivionMpCSharpMod.ECS.Registry;
using OblivionMpCSharpMod.ECS.Values;
using BraviLor.Api.Attributes;
using BraviLor.Api.ECS.Worlds;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Api.Multiplayer.ECS.Values;
using BraviLor.Relay.Common.Oblivion.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS;
using BraviLor.Relay.Common.Oblivion.ECS.Values;
using BraviLor.SDK.Client.Relay.State;

namespace OblivionMpCSharpMod.ECS.Systems;

/// <summary>
/// Publishes the local player's level on the locally owned main characters, and pushes the session's
/// scaling policy into the game.
/// </summary>
internal partial class SessionScalingSystem : BaseSystem, INativeBindable<SessionScalingSystem.NativeBinding> {
    NativeBinding _binding;
    readonly ClientOwnershipManager _clientOwnership;
    /// <summary>
    /// Main characters carrying a level; PublishLocalLevel writes the local level onto the locally
    /// owned ones.
    /// </summary>
    private readonly Query<MetadataComponent, MainCharacterComponent, LevelComponent> _characters;
    /// <summary>
    /// The scaling policy comes from a ScalingComponent on the session entity.
    /// </summary>
    private readonly Query<ScalingComponent> _session;

    public SessionScalingSystem(
        ClientOwnershipManager clientOwnership, Store world) {
        _clientOwnership = clientOwnership;
        _characters      = world.Query<MetadataComponent, MainCharacterComponent, LevelComponent>();
        _session         = world.Query<ScalingComponent>();
    }

    public void BindNative(NativeBinding binding) {
        binding.EnsureValid();
        _binding = binding;
    }

    protected override void OnUpdateGroup() {
        // Nothing is published or pushed until a valid binding is stored by BindNative.
        if (!_binding.IsValid) return;
        PublishLocalLevel();
        PushScalingActive();
    }

    /// <summary>
    /// Only the locally owned characters are written: the other players' levels arrive from their
    /// own clients.
    /// </summary>
    private unsafe void PublishLocalLevel() {
        var level = _binding.GetLocalPlayerLevel(_binding.Target);
        _characters.ForEachEntity((ref metadata, ref mainCharacter, ref levelComponent, entity) => {
            if (_clientOwnership.OwnsEntity(metadata)) levelComponent.Level = level;
        });
    }

    /// <summary>
    /// Pushed every update, as the other sync systems do. Without a session entity (not connected,
    /// or the session not yet received) the game is told scaling is off.
    /// </summary>
    private unsafe void PushScalingActive() {
        var active = false;
        _session.ForEachEntity((ref scaling, entity) => active = IsScalingActive(scaling.Policy));
        _binding.SetScalingActive(_binding.Target, active ? 1 : 0);
    }

    /// <summary>
    /// A policy value outside Off and Scaled throws, so a new policy must be added here before the
    /// relay can send it.
    /// </summary>
    private static bool IsScalingActive(ScalingPolicy policy) => policy switch {
        ScalingPolicy.Off => false,
        ScalingPolicy.Scaled => true,
        _ => throw new ArgumentOutOfRangeException(nameof(policy), policy, "Unhandled scaling policy.")
    };

    [DeriveNativeBinding]
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct NativeBinding {
        public void* Target;

        /// <summary>
        /// The local player's level in the game.
        /// </summary>
        public delegate* unmanaged[Cdecl]<void*, ushort> GetLocalPlayerLevel;

        /// <summary>
        /// (target, active): 1 scales the world to the players' levels, 0 leaves it as the game has it.
        /// </summary>
        public delegate* unmanaged[Cdecl]<void*, int, void> SetScalingActive;

        public unsafe bool IsValid =>
            (nint)Target != 0 &&
            (nint)GetLocalPlayerLevel != 0 &&
            (nint)SetScalingActive != 0;

        public void EnsureValid() => EnsureValid("NativeBinding");

        public unsafe void EnsureValid(string path) {
            Require((nint)Target, path, nameof(Target));
            Require((nint)GetLocalPlayerLevel, path, nameof(GetLocalPlayerLevel));
            Require((nint)SetScalingActive, path, nameof(SetScalingActive));
        }

        private static void Require(nint pointer, string path, string name) {
            if (pointer == 0) throw new InvalidOperationException($"{path}.{name} is null");
        }
    }
}
