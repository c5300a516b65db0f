using System;
using System.Runtime.CompilerServices;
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
internal class AreaManager : IDisposable
{
    private readonly OblivionMpEventBus _eventBus;
    private readonly ClientState _clientState;
    private readonly OblivionMpAreaState _areaState;
    private NativeBinding _binding;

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
    /// Validated before storing, so an incomplete binding throws and leaves the previous one in
    /// place.
    /// </summary>
    public void BindNative(NativeBinding binding)
    {
        binding.EnsureValid();
        _binding = binding;
    }

    /// <summary>
    /// The handle keeps this manager reachable while native code holds the pointer. Each call
    /// allocates a new one.
    /// </summary>
    public unsafe ManagedBinding GetManagedBinding()
    {
        return new ManagedBinding
        {
            ManagedTarget = GCHandle.ToIntPtr(GCHandle.Alloc(this)),
            BeginPlay = &BeginPlayNative,
            EndPlay = &EndPlayNative,
        };
    }

    /// <summary>
    /// The game learns the area is joined only once the client state has joined it, with the
    /// area's entity.
    /// </summary>
    private unsafe void OnJoinedArea(AreaId areaId, Entity areaEntity)
    {
        _binding.OnJoinedArea(_binding.Target, areaId, areaEntity.RawEntity);
    }

    private unsafe void OnLeftArea(AreaId areaId, Entity areaEntity)
    {
        _binding.OnLeftArea(_binding.Target, areaId, areaEntity.RawEntity);
    }

    /// <summary>
    /// Called once the area's master client is written. The game is only told that it changed, for
    /// the area it is in; it asks the area state who the master is.
    /// </summary>
    public unsafe void NotifyMasterChanged()
    {
        if (_clientState.CurrentAreaId is not { } areaId) return;
        _binding.OnMasterChanged(_binding.Target, areaId);
    }

    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
    private static void BeginPlayNative(nint areaManagerPtr, NativeString256 areaId) => BeginPlay(areaManagerPtr, areaId);

    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
    private static void EndPlayNative(nint areaManagerPtr) => EndPlay(areaManagerPtr);

    /// <summary>
    /// Native entry point taking the pointer from GetManagedBinding. The log line comes first, so a
    /// call is visible even when resolving the handle fails. Exceptions are logged and never reach
    /// the native caller, so a failure here never unwinds through the native level start or end
    /// hook.
    /// </summary>
    public static void BeginPlay(nint areaManagerPtr, NativeString256 areaId)
    {
        try
        {
            Logging.Logging.LogInformation(nameof(BeginPlay) + " called in C#");
            GCHandle handle = GCHandle.FromIntPtr(areaManagerPtr);
            AreaManager areaManager = (AreaManager)handle.Target!;

            areaManager.BeginPlay(areaId);
        }
        catch (Exception e)
        {
            Logging.Logging.LogException(e, $"Exception in {nameof(BeginPlay)}");
        }
    }

    /// <summary>
    /// Only raises the gameplay-level event; joining the area is left to the client state. The
    /// event bus declines a repeated begin.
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
            AreaManager areaManager = (AreaManager)handle.Target!;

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
    /// Handed to the game by value: the handle and the two level hooks it calls with it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct ManagedBinding
    {
        public nint ManagedTarget;

        /// <summary>(ManagedTarget, area name): a gameplay level began.</summary>
        public delegate* unmanaged[Cdecl]<nint, NativeString256, void> BeginPlay;

        /// <summary>(ManagedTarget): the gameplay level ends.</summary>
        public delegate* unmanaged[Cdecl]<nint, void> EndPlay;
    }

    /// <summary>
    /// Callbacks into native code. IsValid requires Target and all three handlers.
    /// </summary>
    [DeriveNativeBinding]
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct NativeBinding
    {
        public void* Target;

        /// <summary>(target, area, the area's entity).</summary>
        public delegate* unmanaged[Cdecl]<void*, AreaId, RawEntity, void> OnJoinedArea;

        /// <summary>(target, area, the area's entity).</summary>
        public delegate* unmanaged[Cdecl]<void*, AreaId, RawEntity, void> OnLeftArea;

        /// <summary>(target, area).</summary>
        public delegate* unmanaged[Cdecl]<void*, AreaId, void> OnMasterChanged;

        public readonly bool IsValid =>
            Target != null
            && OnJoinedArea != null
            && OnLeftArea != null
            && OnMasterChanged != null;

        public readonly void EnsureValid() => EnsureValid(nameof(NativeBinding));

        public readonly void EnsureValid(string path)
        {
            if (Target == null) throw new InvalidOperationException(path + ".Target is null");
            if (OnJoinedArea == null) throw new InvalidOperationException(path + ".OnJoinedArea is null");
            if (OnLeftArea == null) throw new InvalidOperationException(path + ".OnLeftArea is null");
            if (OnMasterChanged == null) throw new InvalidOperationException(path + ".OnMasterChanged is null");
        }
    }
}
