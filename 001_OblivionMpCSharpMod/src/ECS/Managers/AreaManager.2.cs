using Friflo.Engine.ECS;
using BraviLor.Api.Attributes;
using BraviLor.Api.Idents;
using BraviLor.Native.Container;
using BraviLor.SDK.Client.Relay.State;
using OblivionMpCSharpMod.Logging;
using OblivionMpCSharpMod.State;
using System;
using System.Runtime.InteropServices;

namespace OblivionMpCSharpMod.ECS.Managers;
internal partial class AreaManager : IDisposable
{
    #region Native Bindings

    [DeriveNativeBinding]
    public unsafe partial struct NativeBinding
    {
        public required nuint Target;

        public required func* OnJoinedArea;
        public required func* OnLeftArea;
        public required func* OnMasterChanged;
    }

    private NativeBinding _binding;

    public void BindNative(NativeBinding binding)
    {
        binding.EnsureValid();

        _binding = binding;
    }

    #endregion

    public AreaManager(OblivionMpEventBus eventBus, ClientState client, OblivionMpAreaState areaState)
    {
        _eventBus = eventBus;
        _clientState = client;
        _areaState = areaState;

        // These handlers hold this manager alive through ClientState until Dispose unsubscribes
        // them.
        _clientState.OnJoinedArea += OnJoinedArea;
        _clientState.OnLeftArea += OnLeftArea;
    }

    public void Dispose()
    {
        _clientState.OnJoinedArea -= OnJoinedArea;
        _clientState.OnLeftArea -= OnLeftArea;
    }

    public ManagedBinding GetManagedBinding()
    {
        // The handle is never freed, so native code can call BeginPlay and EndPlay with this
        // pointer for as long as the manager lives.
        var handle = GCHandle.Alloc(this);
        var ptr = GCHandle.ToIntPtr(handle);
        return new ManagedBinding
        {
            ManagedTarget = ptr
        };
    }


    public static void BeginPlay(nint areaManagerPtr, NativeString256 areaId)
    {
        // Exceptions are logged and not rethrown, so a failure here never unwinds through the
        // native level start or end hook.
        try
        {
            Logging.Logging.LogInformation("BeginPlay called in C#");
            var handle = GCHandle.FromIntPtr(areaManagerPtr);
            var controller = (AreaManager)handle.Target!;
            controller.BeginPlay(areaId);
        }
        catch (Exception ex)
        {
            Logging.Logging.LogException(ex, "Exception in BeginPlay");
        }
    }

    protected void BeginPlay(NativeString256 areaId)
    {
        // The Try prefix suggests the event bus may decline this call, for example for a level
        // that is not a gameplay level.
        _eventBus.TryInvokeBeginPlayGameplayLevel(areaId);
    }

    public static void EndPlay(nint areaManagerPtr)
    {
        try
        {
            Logging.Logging.LogInformation("EndPlay called in C#");
            var handle = GCHandle.FromIntPtr(areaManagerPtr);
            var controller = (AreaManager)handle.Target!;
            controller.EndPlay();
        }
        catch (Exception ex)
        {
            Logging.Logging.LogException(ex, "Exception in EndPlay");
        }
    }

    protected void EndPlay()
    {
        _eventBus.TryInvokeEndPlayGameplayLevel();
    }
}
