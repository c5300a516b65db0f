using System;
using System.Runtime.InteropServices;
using Friflo.Engine.ECS;
using OblivionMpCSharpMod.Logging;
using OblivionMpCSharpMod.State;
using BraviLor.Api.Attributes;
using BraviLor.Api.Idents;
using BraviLor.Native.Container;
using BraviLor.SDK.Client.Relay;
using BraviLor.SDK.Client.Relay.State;

namespace OblivionMpCSharpMod.ECS.Managers;

/// <summary>
/// Manages the AreaId as made by the player/rpc. Does not join the area,
/// this is done by client state. This "manager" is also responsible for changing/raising the areaId events
/// </summary>
internal partial class AreaManager : IDisposable
{

    /// <summary>
    /// Subscribes to the client state's area events. Dispose must be called to unsubscribe,
    /// otherwise the client state keeps calling into this instance.
    /// </summary>
    public AreaManager(OblivionMpEventBus eventBus, ClientState client, OblivionMpAreaState areaState)
    {
        _eventBus = eventBus;
        _clientState = client;
        _areaState = areaState;
        
        _clientState.OnJoinedArea += OnJoinedArea;
        _clientState.OnLeftArea += OnLeftArea;
    }

    
    public void Dispose()
    {
        _clientState.OnJoinedArea -= OnJoinedArea;
        _clientState.OnLeftArea -= OnLeftArea;
    }

    /// <summary>
    /// The handle keeps this manager reachable while native code holds the pointer. Each call
    /// allocates a new one.
    /// </summary>
    public ManagedBinding GetManagedBinding()
    {
        return new ManagedBinding
        {
            ManagedTarget = GCHandle.ToIntPtr(GCHandle.Alloc(this))
        };
    }

    /// <summary>
    /// Native entry point taking the pointer from GetManagedBinding. The log line comes first, so a
    /// call is visible even when resolving the handle fails. Exceptions are logged and never reach
    /// the native caller.
    /// </summary>
    public static void BeginPlay(nint areaManagerPtr, NativeString256 areaId)
    {
        try
        {
            Logging.Logging.LogInformation(nameof(BeginPlay) + " called in C#");
            GCHandle handle = GCHandle.FromIntPtr(areaManagerPtr);
            AreaManager areaManager = (AreaManager)handle.Target;

            areaManager.BeginPlay(areaId);
        }
        catch (Exception e)
        {
            Logging.Logging.LogException(e, $"Exception in {nameof(BeginPlay)}");
        }
    }

    /// <summary>
    /// Only raises the gameplay-level event; joining the area is left to the client state.
    /// </summary>
    protected void BeginPlay(NativeString256 areaId)
    {
        _eventBus.TryInvokeBeginPlayGameplayLevel(areaId);
    }

    /// <summary>
    /// Same pattern as the static BeginPlay, for the end of a gameplay level.
    /// </summary>
    public static void EndPlay(nint areaManagerPtr)
    {
        try
        {
            Logging.Logging.LogInformation(nameof(EndPlay) + " called in C#");
            GCHandle handle = GCHandle.FromIntPtr(areaManagerPtr);
            AreaManager areaManager = (AreaManager)handle.Target;

            areaManager.EndPlay();
        }
        catch (Exception e)
        {
            Logging.Logging.LogException(e, $"Exception in {nameof(EndPlay)}");
        }
    }

    protected void EndPlay()
    {
        _eventBus.TryInvokeEndPlayGameplayLevel();
    }
    

    /// <summary>
    /// Validated before storing, so an incomplete binding throws and leaves the previous one in
    /// place.
    /// </summary>
    public void BindNative(NativeBinding binding)
    {
        binding.EnsureValid();
        _binding = binding;
    }

    
    

    /// <summary>
    /// Callbacks into native code. IsValid requires Target and all three handlers.
    /// </summary>
    [DeriveNativeBinding]
    public struct NativeBinding
    {
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void OnJoinedAreaHandler(nint ptr, AreaId areaId, Entity player);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void OnLeftAreaHandler(nint ptr, AreaId areaId, Entity player);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void OnMasterChangedHandler(nint ptr, AreaId areaId);
        public nint Target { get; set; }

        public OnJoinedAreaHandler OnJoinedArea { get; set; }

        public OnLeftAreaHandler OnLeftArea { get; set; }

        public OnMasterChangedHandler OnMasterChanged { get; set; }

        public bool IsValid
        {
            get
            {
                unsafe
                {
                    return Target != 0
                        && OnJoinedArea != null
                        && OnLeftArea != null
                        && OnMasterChanged != null;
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
                if (OnJoinedArea == null) throw new InvalidOperationException(path + ".OnJoinedArea is null");
                if (OnLeftArea == null) throw new InvalidOperationException(path + ".OnLeftArea is null");
                if (OnMasterChanged == null) throw new InvalidOperationException(path + ".OnMasterChanged is null");
            }
        }
    }
}
