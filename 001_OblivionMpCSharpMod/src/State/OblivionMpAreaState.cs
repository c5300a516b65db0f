/*
 * Exposes area state to the game as a struct holding a GCHandle to this object plus function
 * pointers for two static callbacks. The game passes the handle back into a callback, which
 * resolves it to the instance and reads InRoom or IsMasterClient from ClientState. Exceptions
 * inside a callback are logged and reported as false.
 */
using System;
using System.Runtime.InteropServices;
using OblivionMpCSharpMod.ECS.Entities;
using OblivionMpCSharpMod.Logging;
using BraviLor.Api.ECS.Components;
using BraviLor.Api.Idents;
using BraviLor.SDK.Client.Relay.State;

namespace OblivionMpCSharpMod.State;

class OblivionMpAreaState
{
    /// <summary>
    /// Sequential layout keeps the field order fixed for the native side reading this struct.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ManagedBinding
    {
        public IntPtr ManagedTarget;

        /// <summary>
        /// <see cref="GetIsInRoomDelegate"/> and <see cref="GetIsMasterClientDelegate"/>, called by
        /// the game with <see cref="ManagedTarget"/>.
        /// </summary>
        public IntPtr GetIsInRoom;
        public IntPtr GetIsMasterClient;
    }
    
    public delegate bool GetIsInRoomDelegate(IntPtr areaStatePtr);
    public delegate bool GetIsMasterClientDelegate(IntPtr areaStatePtr);
    
    ClientState _state;

    /// <summary>
    /// Held for the life of the process, so the functions handed to the game stay callable.
    /// </summary>
    static readonly GetIsInRoomDelegate _getIsInRoom = GetIsInRoom;
    static readonly GetIsMasterClientDelegate _getIsMasterClient = GetIsMasterClient;

    public OblivionMpAreaState(ClientState state)
    {
        _state = state;
    }
    
    public ManagedBinding GetManagedBinding()
    {
        // Each call allocates a new normal GCHandle, which keeps this instance from being
        // collected for as long as that handle exists.
        return new ManagedBinding
        {
            ManagedTarget = GCHandle.ToIntPtr(GCHandle.Alloc(this)),
            GetIsInRoom = Marshal.GetFunctionPointerForDelegate(_getIsInRoom),
            GetIsMasterClient = Marshal.GetFunctionPointerForDelegate(_getIsMasterClient),
        };
    }
    
    public bool InRoom => _state.CurrentAreaId != null;
    /// <summary>
    /// False when not in an area, when the area names no master client, or when the master differs
    /// from the local player.
    /// </summary>
    public bool IsMasterClient => MasterClientId is {} masterId && masterId == _state.LocalPlayerId;
    public PlayerId? MasterClientId => CurrentArea?.Scope.MasterClient;
    /// <summary>
    /// A fresh AreaEntity wrapper is built on every read.
    /// </summary>
    public AreaEntity? CurrentArea => _state.CurrentAreaEntity is {} e ? new AreaEntity(e) : null;


    public static bool GetIsInRoom(IntPtr areaStatePtr)
    {
        // Exceptions are caught so none cross back into the game's native caller; false stands in
        // for any failure.
        try
        {
            var handle = GCHandle.FromIntPtr(areaStatePtr);
            return ((OblivionMpAreaState)handle.Target!).InRoom;
        }
        catch (Exception e)
        {
            Logging.Logging.LogException(e, "Exception in GetIsInRoom");
            return default;
        }
    }
    
    public static bool GetIsMasterClient(IntPtr areaStatePtr)
    {
        try
        {
            var handle = GCHandle.FromIntPtr(areaStatePtr);
            return ((OblivionMpAreaState)handle.Target!).IsMasterClient;
        }
        catch (Exception e)
        {
            Logging.Logging.LogException(e, "Exception in GetIsMasterClient");
            return default;
        }
    }
}
