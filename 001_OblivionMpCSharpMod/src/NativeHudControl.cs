using System.Runtime.CompilerServices;
using BraviLor.Api.Attributes;
using OblivionMpCSharpMod.ECS.Systems;
using OblivionMpCSharpMod.State;
using System.Numerics;
using Friflo.Engine.ECS;
using Microsoft.Extensions.Logging;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Api.Mapping.Data;
using BraviLor.SDK.Client.Relay;
using BraviLor.SDK.Client.Relay.State;
using Log = System.Console;
using System.Diagnostics.CodeAnalysis;
using Math = System.Math;


namespace OblivionMpCSharpMod;

internal partial class NativeHudControl : INativeBindable<NativeHudControl.NativeBinding>
{
    [DeriveNativeBinding]
    public unsafe partial struct NativeBinding
    {
        public void* Target;

        /// <summary>
        /// (target, message, position, seconds): the game shows the message at the position for
        /// that long. The message is a null-terminated UTF-16 string, valid only during the call.
        /// </summary>
        public delegate* unmanaged[Cdecl]<void*, char*, MessagePosition, float, void> ShowMessage;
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

    public unsafe void ShowMessage(string message, MessagePosition position, float seconds)
    {
        fixed (char* chars = message)
        {
            _binding.ShowMessage(_binding.Target, chars, position, seconds);
        }
    }
}
