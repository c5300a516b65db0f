/*
 * Mirrors the client's connection state into memory owned by native code. BindNative stores four
 * pointers, and handlers subscribed to ClientState's connect and disconnect events write the local
 * player's id and entity, and the player lists, through them. Before a binding is stored, those
 * events only log at debug level. The getters read back through the same pointers. Dispose
 * unsubscribes the handlers.
 */
using System;
using OblivionMpCSharpMod.Interop.Systems;
using BraviLor.Api.Attributes;
using BraviLor.Api.Idents;
using BraviLor.Native.Container;
using Microsoft.Extensions.Logging;
using BraviLor.Api.Multiplayer.Protocol;
using BraviLor.Api.ECS.Worlds;
using BraviLor.SDK.Client.Relay.State;
using Friflo.Engine.ECS;

namespace OblivionMpCSharpMod.State;

internal partial class NativeClientState : INativeBindable<NativeClientState.NativeBinding>, IDisposable
{
    /// <summary>
    /// Pointers into native storage. All four must be non-null before anything is written through
    /// them.
    /// </summary>
    [DeriveNativeBinding]
    public struct NativeBinding
    {
        public unsafe PlayerId* LocalPlayerId;
        public unsafe RawEntity* LocalPlayerEntity;   
        public unsafe NativeList<PlayerId>* AllPlayers;
        public unsafe NativeList<RawEntity>* AllPlayerEntities;

        public unsafe bool IsValid
        {
            get
            {
                if (LocalPlayerId == null)
                    return false;
                if (LocalPlayerEntity == null)
                    return false;
                if (AllPlayers == null)
                    return false;
                if (AllPlayerEntities == null)
                    return false;
                return true;
            }
        }

        public void EnsureValid()
        {
            EnsureValid("NativeBinding");
        }

        /// <summary>
        /// Throws for the first null field in declaration order, prefixed by the path. For example,
        /// with only AllPlayers null, the parameterless overload throws "NativeBinding.AllPlayers
        /// is null".
        /// </summary>
        public unsafe void EnsureValid(string path)
        {
            if (LocalPlayerId == null)
                throw new InvalidOperationException(path + ".LocalPlayerId is null");
            if (LocalPlayerEntity == null)
                throw new InvalidOperationException(path + ".LocalPlayerEntity is null");
            if (AllPlayers == null)
                throw new InvalidOperationException(path + ".AllPlayers is null");
            if (AllPlayerEntities == null)
                throw new InvalidOperationException(path + ".AllPlayerEntities is null");
        }
    }

    readonly BraviLor.Api.ECS.Worlds.Store _world;
    readonly ClientState _state;
    readonly ILogger _logger;
    NativeBinding _binding;
    
    /// <summary>
    /// Null both while unbound and while the native slot holds PlayerId.Invalid, which is the value
    /// written on disconnect.
    /// </summary>
    unsafe public PlayerId? LocalPlayerId
    {
        get
        {
            if (_binding.LocalPlayerId == null)
                return null;
            var id = *_binding.LocalPlayerId;
            return (id == PlayerId.Invalid) ? null : id;
        }
    }
    
    unsafe public Entity? LocalPlayerEntity
    {
        get
        {
            if (_binding.LocalPlayerEntity == null)
                return null;
            var entity = *_binding.LocalPlayerEntity;
            // The raw value is resolved to an Entity through the ECS store; the default raw entity
            // means no player.
            return (entity == default) ? null : _world.GetEntityByRawEntity(entity);
        }
    }

    /// <summary>
    /// Connection is judged from the native slot, not from ClientState, so it reads false until a
    /// binding is stored.
    /// </summary>
    public bool IsConnected => LocalPlayerId != null;

    public AreaId? CurrentAreaId => _state.CurrentAreaId;
    
    public NativeClientState(BraviLor.Api.ECS.Worlds.Store world, ClientState state, ILogger logger)
    {
        _world = world;
        _state = state;
        _logger = logger;
        _state.OnConnected += OnConnected;
        _state.OnDisconnected += OnDisconnected;
    }

    public void Dispose()
    {
        _state.OnConnected -= OnConnected;
        _state.OnDisconnected -= OnDisconnected;
    }

    unsafe void OnConnected(PlayerId playerId, Entity playerEntity)
    {
        // One copy of the binding serves both the validity check and the writes.
        var binding = _binding;
        if (!binding.IsValid)
        {
            _logger.LogDebug("Native binding not bound");
        }
        else
        {
            *binding.LocalPlayerId = playerId;
            *binding.LocalPlayerEntity = playerEntity.RawEntity;
            // Connecting appends the local player to both lists, keeping the two lists
            // index-aligned.
            binding.AllPlayers->Add(playerId);
            binding.AllPlayerEntities->Add(playerEntity.RawEntity);
        }
    }
    
    unsafe void OnDisconnected(PlayerId playerId, Entity? playerEntity, DisconnectedReason reason)
    {
        var binding = _binding;
        if (!binding.IsValid)
        {
            _logger.LogDebug("Native binding not bound");
        }
        else
        {
            // Invalid and the default entity read as no player, so native code sees the client as
            // not connected; once disconnected no player is known, the local one included.
            *binding.LocalPlayerId = PlayerId.Invalid;
            *binding.LocalPlayerEntity = default;
            binding.AllPlayers->Clear();
            binding.AllPlayerEntities->Clear();
        }
    }

    public void BindNative(NativeBinding binding)
    {
        // Validated before assignment, so a binding with a null pointer throws
        // InvalidOperationException and never replaces the stored one.
        binding.EnsureValid();
        _binding = binding;
    }
}
