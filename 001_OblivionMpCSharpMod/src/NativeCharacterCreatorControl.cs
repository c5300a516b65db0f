using BraviLor.Api.Attributes;
using System.Numerics;
using Friflo.Engine.ECS;
using Friflo.Engine.ECS.Systems;
using Microsoft.Extensions.Logging;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Api.Multiplayer.ECS.Registry;
using BraviLor.Api.Multiplayer.ECS.Systems;
using OblivionMpCSharpMod.ECS.Systems;
using BraviLor.Api.Mapping.Events;
using BraviLor.SDK.Client.Relay;
using BraviLor.SDK.Client.Relay.State;
using Log = System.Console;


namespace OblivionMpCSharpMod;

internal partial class NativeCharacterCreatorControl : INativeBindable<NativeCharacterCreatorControl.NativeBinding>
{
    [DeriveNativeBinding]
    public unsafe partial struct NativeBinding
    {
        public void* Target;

        /// <summary>
        /// (target, menu): the game opens that character creation menu for the local player.
        /// </summary>
        public delegate* unmanaged[Cdecl]<void*, CharacterMenu, void> Open;

        /// <summary>
        /// (target): non-zero while any character creation menu is open.
        /// </summary>
        public delegate* unmanaged[Cdecl]<void*, int> IsAnyOpen;
    }

    private NativeBinding _binding;

    /// <summary>
    /// Checked before it is stored, so a rejected binding keeps the previous one.
    /// </summary>
    public void BindNative(NativeBinding binding)
    {
        binding.EnsureValid();
        _binding = binding;
    }

    public unsafe void Open(CharacterMenu menu)
    {
        _binding.Open(_binding.Target, menu);
    }

    public unsafe bool IsAnyOpen()
    {
        return _binding.IsAnyOpen(_binding.Target) != 0;
    }
}
