/*
 * Exposes static entry points that the native C++ host calls with a pointer to an argument block
 * and its size in bytes; every one returns 0 on success or 1 on failure. Init builds the
 * container, loads mods, adds ECS systems, assigns RPC code offsets and starts the relay.
 * InitUnreal then binds CEF, starts services and starts the ECS loop and connection, Update ticks
 * that loop each frame, and DeInit tears everything down in a fixed order. The update counter is
 * shared with the restore and clean-up polls, which report completion one update late. The snippet
 * entry points share one current execution and cancellation source, so Begin, Step, Poll and
 * Cancel act on a single run at a time.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Runtime.Loader;
using BraviLor.Api.Multiplayer;
using BraviLor.Api.Multiplayer.Interop;
using BraviLor.Api.Multiplayer.RPC;
using BraviLor.Api.Serialization;
using BraviLor.Cef.Rpc;
using BraviLor.Cef.Messaging;
using BraviLor.SDK.Client;
using BraviLor.SDK.Services;
using Friflo.Engine.ECS.Systems;
using BraviLor.SDK.Client.Entities;
using BraviLor.SDK.Client.Systems;
using BraviLor.Native.Container;
using BraviLor.Native.LowLevel;
using System.ComponentModel;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using OblivionMpCSharpMod.Logging;
using OblivionMpCSharpMod.SnippetRuntime;
using OblivionMpCSharpMod.Utils;
using DryIoc;
using Friflo.Engine.ECS;
using BraviLor.Api;
using BraviLor.Api.ECS.Worlds;
using BraviLor.Api.Idents;
using BraviLor.Native;
using BraviLor.Api.DI;

namespace OblivionMpCSharpMod;

[EditorBrowsable(EditorBrowsableState.Never)]
public static class EntryPoint
{
    /// <summary>
    /// Counts Update calls that ticked the ECS loop without throwing. The two readiness polls
    /// compare it against their latched frame.
    /// </summary>
    private static long _updateCount = 0;
    /// <summary>
    /// The update count at which the connection first reported the restore complete. It is null
    /// until then, and it is cleared by BeginRestoreAfterLoad and by any poll where the restore is
    /// not complete.
    /// </summary>
    private static long? _loadReadyFrame;
    /// <summary>
    /// The same latch as _loadReadyFrame, used for the clean-up before an unload.
    /// </summary>
    private static long? _unloadReadyFrame;
    /// <summary>
    /// Filled on first use by the Snippets property and then reused for the rest of the process.
    /// </summary>
    private static ManagedSnippetRegistry? _snippets;
    private const string SnippetAssemblyFileName = "OblivionMpCSharpMod.Snippets.dll";

    // The async snippet execution the current Step/Poll pair refers to (null when none).
    private static ManagedSnippetExecution? _currentExecution;
    /// <summary>
    /// The token source for _currentExecution. SnippetBegin replaces it, SnippetCancel signals it,
    /// and SnippetPoll disposes and clears it once the run has finished.
    /// </summary>
    private static CancellationTokenSource? _currentCts;

    /// <summary>
    /// Falls back to the process's current directory when GetDirectoryName yields null for the
    /// assembly location.
    /// </summary>
    private static string ModDirectory =>
        Path.GetDirectoryName(typeof(EntryPoint).Assembly.Location) ?? Environment.CurrentDirectory;

    /// <summary>
    /// Expects a block holding exactly one pointer. The logger is installed before the size check,
    /// so native logging works even when that check returns 1.
    /// </summary>
    public static int
        InitNativeTracker(nint args, int sizeBytes)
    {
        Logging.Logging.LogInformation("InitNativeTracker called in C#");
        // Init the Native PInvoke Logging (used when the C# mod calls back into C++)
        BraviLor.Native.Logging.NativeLogging.Logger = LoggerFactory.Create(builder =>
            builder.AddProvider(new InteropLoggerProvider())).CreateLogger("C#");
        // The size is compared with the managed size of nint, so a mismatch between a 32-bit and a
        // 64-bit build returns 1.
        if (sizeBytes != SizeOfHelper<nint>.Size)
        {
            return 1;
        }

        try
        {
            var argsPtr = new Memory(args, sizeBytes);
            // Only a zero pointer reaches NativeTrackerRepo.Init. A non-zero one throws, the catch
            // logs it, and the method still returns 0.
            nint trackerPtr = argsPtr.Read<nint>();
            if (trackerPtr != nint.Zero)
                throw new InvalidOperationException(
                    "Tracking is set up on the C++ side, but it is not set up on the C# side. Incompatible memory layouts will cause crashes!");
            NativeTrackerRepo.Init(trackerPtr, AllocatorKind.HGlobal);
        }
        catch (Exception e)
        {
            Logging.Logging.LogException(e, "Exception in InitNativeTracker");
        }

        return 0;
    }

    /// <summary>
    /// Expects an empty argument block; any other size returns 1. A failure while disposing is
    /// logged, and the method still returns 0.
    /// </summary>
    public static int DisposeNativeTracker(nint args, int sizeBytes)
    {
        Logging.Logging.LogInformation("DisposeNativeTracker called in C#");
        if (sizeBytes != 0)
        {
            return 1;
        }

        try
        {
            NativeTrackerRepo.Dispose();
        }
        catch (Exception e)
        {
            Logging.Logging.LogException(e, "Exception in DisposeNativeTracker");
        }

        return 0;
    }

    /// <summary>
    /// The steps run in order and each relies on the ones before it. The config feeds container
    /// setup, mods must be loaded before they are initialised, and the relay starts only after
    /// hosted services are running. Any exception aborts the rest of Init and returns 1.
    /// </summary>
    public static int Init(nint args, int sizeBytes)
    {
        Logging.Logging.LogInformation("Hello from managed .NET!");
        Logging.Logging.LogInformation($".NET version: {Environment.Version}");
        Logging.Logging.LogInformation("[OblivionMpCSharpMod] build 0.2.263.1313 (commit 8505dbd0)");

        try
        {
            // Subscribed first, so exceptions raised during the rest of Init are logged even when
            // something catches them.
            AppDomain.CurrentDomain.FirstChanceException += OnFirstChanceException;

            // Load Mod Config
            var config = JsonSerializer.Deserialize<AppConfig>(
                File.ReadAllText(Path.Combine(ModDirectory, "Config.json")));
            if (config == null)
            {
                Logging.Logging.LogError("Cannot find config file");
                return 1;
            }

            DI.Instance.Init(ModDirectory, config);
            DI.Instance.ModLoader.LoadMods();

            // Runs after LoadMods, so the set of loaded assemblies it sees already includes the
            // mods.
            Friflo.Engine.ECS.SchemaBootstrap.InitializeFromLoadedAssemblies();
            DI.Instance.RegisterModDeclarations();
            DI.Instance.ModLoader.InitMods(DI.Instance);

            DI.Instance.ApplyShapeMappings();
            DI.Instance.ApplyArchetypeExtensions();

            DI.Instance.ApplyArchetypeTags();
            // ModSystemGate is added before ModSystemUpdates, so it comes first among SystemRoot's
            // children.
            DI.Instance.World.SystemRoot.Add(new ModSystemGate(
                DI.Instance.Resolve<IEntities>(),
                DI.Instance.Resolve<Microsoft.Extensions.Logging.ILogger>()));

            DI.Instance.World.SystemRoot.Add(new ModSystemUpdates(DI.Instance));

            // Dependency assemblies are loaded before AssignRpcOffsets, so their manifests are
            // among the AppDomain assemblies that get scanned for offsets.
            DI.Instance.ModLoader.LoadModDependencyAssemblies();
            AssignRpcOffsets();

            DI.Instance.StartHostedServices();

            // Kick off the relay connection with the player's identity and login ticket.
            var modData = DryIoc.Resolver.Resolve<ModData>(DI.Instance.Container);
            Logging.Logging.LogInformation("Player identity: {ClientId} (source: {Source})", modData.ClientId,
                modData.IsClientIdFromLauncher ? "launcher" : "Config.json");
            RelayUtils.InitRelay(DI.Instance, config.IpAddress, config.Port, modData.Ticket, config.NoDisconnect);
            Logging.Logging.LogInformation("Relay init: NoDisconnect={NoDisconnect}", config.NoDisconnect);
        }
        catch (Exception e)
        {
            Logging.Logging.LogException(e, "Exception during DI initialization");
            return 1;
        }

        return 0;
    }

    /// <summary>
    /// This is the second stage after Init. A connection that is already running means the stage
    /// has run before, so it logs an error and returns 1 without starting anything twice.
    /// </summary>
    public static int
        InitUnreal(nint args, int sizeBytes)
    {
        Logging.Logging.LogInformation("InitUnreal called in C#");

        try
        {
            var serviceCount = ServiceRegistry.StartAll(DI.Instance);
            Logging.Logging.LogInformation("Started {Count} service(s)", serviceCount);

            // CEF RPC bindings are made before the configuration is frozen.
            DryIoc.Resolver.Resolve<CefRpcBinder>(DI.Instance.Container).BindAll();
            DryIoc.Resolver.Resolve<CefConfiguration>(DI.Instance.Container).Freeze();

            if (DI.Instance.Connection.IsRunning == false)
            {
                // The world is tied to the calling thread before the loop starts, and the loop
                // starts before the connection.
                DI.Instance.World.SetThread(Thread.CurrentThread);
                DI.Instance.EcsLoop.Start();
                DI.Instance.Connection.Start();
            }
            else
            {
                DI.Instance.Logger.LogError("Mod is already initialized");
                return 1;
            }
        }
        catch (Exception e)
        {
            Logging.Logging.LogException(e, "Exception during Unreal initialization");
            return 1;
        }

        return 0;
    }

    /// <summary>
    /// The teardown order matters. Snippets are drained first, then the connection stops, entities
    /// are deleted while the container still exists, the loop stops, and only then is the container
    /// disposed. Disposing earlier would leave DeleteAllEntities without a world to query.
    /// </summary>
    public static int DeInit(nint args, int sizeBytes)
    {
        Logging.Logging.LogInformation("DeInit called in C#");
        try
        {
            // Drain managed snippet sessions before anything is torn down.
            SnippetTeardownSession.DrainForUnload();

            Logging.Logging.LogInformation("[Teardown] DeInit: stopping connection...");
            // The stop is guarded by IsRunning, so DeInit also works when InitUnreal never started
            // the connection.
            if (DI.Instance.Connection.IsRunning)
            {
                DI.Instance.Connection.Stop();
            }

            Logging.Logging.LogInformation("[Teardown] DeInit: connection stopped.");

            // Delete all entities before disposing the container.
            DeleteAllEntities();

            Logging.Logging.LogInformation("[Teardown] DeInit: stopping ECS loop...");
            if (DI.Instance.EcsLoop.IsRunning)
            {
                DI.Instance.EcsLoop.Stop();
            }

            Logging.Logging.LogInformation("[Teardown] DeInit: disposing container...");
            DI.Instance.Dispose();
            Logging.Logging.LogInformation("[Teardown] DeInit: complete.");
        }
        catch (Exception e)
        {
            Logging.Logging.LogException(e, "Exception during shutdown");
            return 1;
        }

        return 0;
    }

    /// <summary>
    /// The C++ side must lay this block out byte for byte the same way, so the flags are single
    /// bytes rather than bool. Both hand-off methods reject any other size.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct ReconnectHandoff
    {
        public byte
            WasConnected; // non-zero if the session was up when the reload began
        public byte HasArea; // non-zero if AreaId below carries the last known area
        public AreaId AreaId; // last known area (valid iff HasArea != 0)
    }

    /// <summary>
    /// Pre-reload step: captures whether a session was up and the last known area, and writes
    /// them into the native hand-off buffer.
    /// </summary>
    public static int CaptureReconnectState(nint args, int sizeBytes)
    {
        if (sizeBytes != SizeOfHelper<ReconnectHandoff>.Size)
        {
            Logging.Logging.LogError("CaptureReconnectState invalid size: C++ {Actual} != {Expected} C#",
                sizeBytes, SizeOfHelper<ReconnectHandoff>.Size);
            return 1;
        }

        try
        {
            // Returns whether a session is up and the last known area, which may be missing.
            var (wasConnected, lastArea) = DI.Instance.Connection.CaptureSession();

            // With no known area, AreaId holds its default value and HasArea = 0 tells the reader
            // to ignore it.
            var handoff = new ReconnectHandoff
            {
                WasConnected = (byte)(wasConnected ? 1 : 0),
                HasArea = (byte)(lastArea.HasValue ? 1 : 0),
                AreaId = lastArea ?? default,
            };

            // The whole struct is written into the caller's buffer so it survives the reload until
            // BeginRestoreAfterLoad reads it back.
            var argsPtr = new Memory(args, sizeBytes);
            argsPtr.Write(handoff);

            Logging.Logging.LogInformation("CaptureReconnectState: connected={Connected}, area={Area}",
                wasConnected, lastArea);
            return 0;
        }
        catch (Exception e)
        {
            Logging.Logging.LogException(e, "Exception in CaptureReconnectState");
            return 1;
        }
    }

    /// <summary>
    /// Post-reload step: reads the captured hand-off back and starts restoring the session.
    /// </summary>
    public static int BeginRestoreAfterLoad(nint args, int sizeBytes)
    {
        if (sizeBytes != SizeOfHelper<ReconnectHandoff>.Size)
        {
            Logging.Logging.LogError("BeginRestoreAfterLoad invalid size: C++ {Actual} != {Expected} C#",
                sizeBytes, SizeOfHelper<ReconnectHandoff>.Size);
            return 1;
        }

        try
        {
            // Reset the frame latch for this restore.
            _loadReadyFrame = null;

            var argsPtr = new Memory(args, sizeBytes);
            var handoff = argsPtr.Read<ReconnectHandoff>();
            // When HasArea is 0, the area passes on as null whatever bytes AreaId holds.
            var lastArea = handoff.HasArea != 0 ? handoff.AreaId : (AreaId?)null;
            DI.Instance.Connection.BeginRestoreAfterLoad(handoff.WasConnected != 0, lastArea);
            return 0;
        }
        catch (Exception e)
        {
            Logging.Logging.LogException(e, "Exception in BeginRestoreAfterLoad");
            return 1;
        }
    }

    /// <summary>
    /// Polled after a load: reports completion one update after the connection first reports
    /// the restore as complete.
    /// </summary>
    public static int IsRestoreAfterLoadComplete(nint args, int sizeBytes)
    {
        // The output is a single int flag: 1 for complete, 0 otherwise.
        if (sizeBytes != SizeOfHelper<int>.Size)
        {
            return 1;
        }

        var complete = false;
        try
        {
            // Suppose the connection first reports complete when _updateCount is 100. The latch
            // becomes 100 and the poll writes 0, and after the next Update raises the count to 101
            // it writes 1. If the connection reverts to incomplete, the latch resets and the wait
            // starts over.
            if (DI.Instance.Connection.IsRestoreAfterLoadComplete())
            {
                _loadReadyFrame ??= _updateCount;
                complete = _updateCount > _loadReadyFrame;
            }
            else
            {
                _loadReadyFrame = null;
            }
        }
        catch (Exception e)
        {
            Logging.Logging.LogException(e, "Exception in IsRestoreAfterLoadComplete");
        }

        // The flag is written outside the try, so an exception still yields 0 in the buffer and a
        // return value of 0.
        var argsPtr = new Memory(args, sizeBytes);
        argsPtr.Write(complete ? 1 : 0);
        return 0;
    }

    /// <summary>
    /// Pre-unload step: starts the connection's clean-up before the level is unloaded.
    /// </summary>
    public static int BeginCleanUpBeforeUnload(nint args, int sizeBytes)
    {
        // The argument block is neither checked nor read.
        try
        {
            // Reset the frame latch for this unload.
            _unloadReadyFrame = null;

            DI.Instance.Connection.BeginCleanUpBeforeUnload();
            return 0;
        }
        catch (Exception e)
        {
            Logging.Logging.LogException(e, "Exception in BeginCleanUpBeforeUnload");
            return 1;
        }
    }

    /// <summary>
    /// Polled before unloading: reports completion one update after the connection first
    /// reports the clean-up as complete.
    /// </summary>
    public static int IsCleanUpBeforeUnloadComplete(nint args, int sizeBytes)
    {
        if (sizeBytes != SizeOfHelper<int>.Size)
        {
            return 1;
        }

        var complete = false;
        try
        {
            // The latch works as in IsRestoreAfterLoadComplete: completion is reported on the
            // first poll after a later update.
            if (DI.Instance.Connection.IsCleanUpBeforeUnloadComplete())
            {
                _unloadReadyFrame ??= _updateCount;
                complete = _updateCount > _unloadReadyFrame;
            }
            else
            {
                _unloadReadyFrame = null;
            }
        }
        catch (Exception e)
        {
            Logging.Logging.LogException(e, "Exception in IsCleanUpBeforeUnloadComplete");
        }

        var argsPtr = new Memory(args, sizeBytes);
        argsPtr.Write(complete ? 1 : 0);
        return 0;
    }

    /// <summary>
    /// Deletes are queued in a command buffer instead of being made while the query is enumerated,
    /// and Playback applies them all at once.
    /// </summary>
    private static void DeleteAllEntities()
    {
        var store = DI.Instance.World;
        var cmdBuffer = store.GetCommandBuffer();
        var count = 0;
        foreach (var entity in store.Query().Entities)
        {
            Logging.Logging.LogInformation("[Teardown] queue delete entity id={Id}", entity.Id);
            cmdBuffer.DeleteEntity(entity.Id);
            count++;
        }

        Logging.Logging.LogInformation("[Teardown] playing back deletes for {Count} entities...", count);
        cmdBuffer.Playback();
        Logging.Logging.LogInformation("[Teardown] playback complete ({Count} entities deleted).", count);
    }

    /// <summary>
    /// Runs three passes. Server codes are taken for ServerRpcManifest and then for
    /// NetworkedEventManifest, and client codes for ServerRpcManifest. The two server passes draw
    /// from the same routing, so their order decides which sets get the lower offsets.
    /// </summary>
    private static void AssignRpcOffsets()
    {
        var offsetProvider = DryIoc.Resolver.Resolve<RpcOffsetProvider>(DI.Instance.Container);
        AssignManifestOffsets(offsetProvider, "ServerRpcManifest", "TotalEventCount", "Offset",
            MessageRouting.Server);
        AssignManifestOffsets(offsetProvider, "NetworkedEventManifest", "TotalEventCount", "Offset",
            MessageRouting.Server);
        AssignManifestOffsets(offsetProvider, "ServerRpcManifest", "TotalClientEventCount", "ClientOffset",
            MessageRouting.Client);
    }

    // Reserves a block of codes per contract set. Copies are grouped by the manifest's Id, so every
    // loaded copy of one contract set is assigned the same offset.
    private static void AssignManifestOffsets(RpcOffsetProvider offsetProvider, string manifestName,
        string countFieldName, string offsetPropertyName, MessageRouting routing)
    {
        // Each entry is one loaded copy of a manifest: its Id, its code count and the static
        // property that receives its offset.
        var entries = new List<(string Id, ushort Count, PropertyInfo Offset)>();
        foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
        {
            // A static class shows up in reflection as both abstract and sealed. Only the first
            // type with that exact name in each assembly is used.
            var manifestType = assembly.Loadable(DI.Instance.Logger)
                .FirstOrDefault(t => t.Name == manifestName && t is { IsAbstract: true, IsSealed: true });
            if (manifestType == null)
            {
                continue;
            }

            var countField = manifestType.GetField(countFieldName, BindingFlags.Public | BindingFlags.Static);
            var offsetProperty = manifestType.GetProperty(offsetPropertyName, BindingFlags.Public | BindingFlags.Static);
            // A missing Id is logged as an error, while a missing count or offset member is only a
            // debug note.
            var idField = manifestType.GetField("Id", BindingFlags.Public | BindingFlags.Static);
            if (idField == null)
            {
                // Without an Id the copies cannot be grouped.
                Logging.Logging.LogError(
                    "Assembly {Assembly} has {Manifest} but is missing expected members - possible generator version mismatch.",
                    assembly.GetName().Name, manifestName);
                continue;
            }

            if (countField == null || offsetProperty == null)
            {
                // A contract with no verbs of this routing.
                Logging.Logging.LogDebug("Assembly {Assembly} declares no {Routing} codes, so none were reserved for it.",
                    assembly.GetName().Name, routing);
                continue;
            }

            // The values are unboxed straight to string and ushort. A field of another type makes
            // the cast throw, and that exception ends Init through its catch.
            entries.Add(((string)idField.GetValue(null)!, (ushort)countField.GetValue(null)!,
                offsetProperty));
        }

        // StringComparer.Ordinal, so the order does not depend on the current culture.
        foreach (var contractSet in entries.GroupBy(e => e.Id).OrderBy(g => g.Key, StringComparer.Ordinal))
        {
            // The first copy's count decides the reserved size. A copy with a different count is
            // logged but still receives the same offset.
            var size = contractSet.First().Count;
            var offset = offsetProvider.GetNextOffset(size, routing);
            foreach (var copy in contractSet)
            {
                if (copy.Count != size)
                {
                    // Same id, different sizes: the copies were built from different sources.
                    Logging.Logging.LogError(
                        "Contract set {Id} is loaded in two sizes, {First} codes and {Other}, so the copies were built from different sources and cannot share one set of codes.",
                        contractSet.Key, size, copy.Count);
                }

                copy.Offset.SetValue(null, (ushort)offset);
            }

            Logging.Logging.LogInformation(
                "Assigned {Routing} offset {Offset} ({Count} codes) to contract set {Id}, in {Copies} load context(s)",
                routing, offset, size, contractSet.Key, contractSet.Count());
        }
    }

    /// <summary>
    /// Expects one float, the frame's delta time. While the loop is not running, the call returns 0
    /// without ticking or counting an update.
    /// </summary>
    public static int Update(nint args, int sizeBytes)
    {
        if (sizeBytes != SizeOfHelper<float>.Size)
        {
            Logging.Logging.LogError("Update arguments invalid size: C++ {Actual} != {Expected} C#",
                sizeBytes, SizeOfHelper<float>.Size);
            return 1;
        }

        if (DI.Instance.EcsLoop.IsRunning)
        {
            try
            {
                var argsPtr = new Memory(args, sizeBytes);
                float deltaTime = argsPtr.Read<float>();
                DI.Instance.EcsLoop.Tick(deltaTime);
                // The count goes up only after Tick returns, so a tick that throws does not move
                // the readiness polls forward.
                _updateCount++;
                // The network id snapshot is pushed and CEF messages are pumped after each tick,
                // in that order.
                DI.Instance.NetworkIdRegistry.PushSnapshot();
                DryIoc.Resolver.Resolve<CefMessagePump>(DI.Instance.Container).Pump();
            }
            catch (Exception e)
            {
                Logging.Logging.LogException(e, "Exception during ECS loop tick");
                return 1;
            }
        }

        return 0;
    }

    /// <summary>
    /// Only logs the CEF state. The argument block is ignored and the only failure is an exception
    /// while reading that state.
    /// </summary>
    public static int CefState(nint args, int sizeBytes)
    {
        try
        {
            var cef = DI.Instance.Cef;
            Logging.Logging.LogInformation(
                "[CefManaged] adopted={Adopted} scheme={Scheme} viewports={Viewports} browsers={Browsers}",
                cef.IsAdopted, cef.IsSchemeInstalled, cef.Viewports.Count, cef.Browsers.Count);
            return 0;
        }
        catch (Exception e)
        {
            Logging.Logging.LogError(e, "[CefManaged] Reading CEF state failed.");
            return 1;
        }
    }

    public static int BindNative(nint args, int sizeBytes)
    {
        // The error reports both the helper size and the marshalled size, so it shows which one
        // the C++ size differs from.
        if (sizeBytes != SizeOfHelper<NativeBinding>.Size)
        {
            Logging.Logging.LogError(
                "BindNative arguments invalid size: C++ {Actual} != {Expected} C# / {Marshalled} C# Marshal", sizeBytes,
                SizeOfHelper<NativeBinding>.Size, Marshal.SizeOf<NativeBinding>());
            return 1;
        }

        var argsPtr = new Memory(args, sizeBytes);
        DI.Instance.BindNative(argsPtr.Read<NativeBinding>());

        return 0;
    }

    /// <summary>
    /// Fills the caller's block with the managed binding after the size check.
    /// </summary>
    public static int GetManagedBinding(nint args, int sizeBytes)
    {
        if (sizeBytes != SizeOfHelper<ManagedBinding>.Size)
        {
            Logging.Logging.LogError("GetManagedBinding arguments invalid size: C++ {Actual} != {Expected} C#",
                sizeBytes, SizeOfHelper<ManagedBinding>.Size);
            return 1;
        }

        var binding = DI.Instance.GetManagedBinding();
        var argsPtr = new Memory(args, sizeBytes);
        argsPtr.Write(binding);

        return 0;
    }

    /// <summary>
    /// Holds the input and output names as fixed UTF-16 buffers of 2048 chars each, with explicit
    /// lengths; no terminator is written.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private unsafe struct ResolveNativeComponentNameArgs
    {
        public int InputNameLength;

        public fixed char InputName[2048];

        public int OutputNameLength;

        public fixed char OutputName[2048];
    }

    /// <summary>
    /// Index is input; the name, its length, the size and the blittable flag are filled in as
    /// output.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private unsafe struct NativeComponentEntryArgs
    {
        public int Index;
        public int NameLength;

        public fixed char Name[2048];

        public int Size;
        public byte Blittable;
    }

    /// <summary>
    /// The registered native component at an index: its full name (UTF-16), managed size and
    /// whether it is blittable, as NativeComponentLogger reports them. An index past the end
    /// returns 1.
    /// </summary>
    public static unsafe int GetNativeComponentEntry(nint args, int sizeBytes)
    {
        if (sizeBytes != Marshal.SizeOf<NativeComponentEntryArgs>())
        {
            Logging.Logging.LogError("GetNativeComponentEntry arguments invalid size: C++ {Actual} != {Expected} C#",
                sizeBytes, Marshal.SizeOf<NativeComponentEntryArgs>());
            return 1;
        }

        var mem = new Memory(args, sizeBytes);
        // The output fields set below are never written back separately; they reach the caller
        // only through this reference into the block.
        ref var p = ref mem.ReadRef<NativeComponentEntryArgs>();
        var types = DI.Instance.NativeComponentRegistry.GetComponentTypes();
        // Unlike SnippetEntry, an out-of-range index here is an error that returns 1.
        if (p.Index < 0 || p.Index >= types.Count)
        {
            Logging.Logging.LogError("GetNativeComponentEntry: no native component at index {Index}", p.Index);
            return 1;
        }

        var type = types[p.Index];
        fixed (char* name = p.Name)
        {
            // A full name longer than 2048 chars is truncated, and NameLength gives the number of
            // chars copied.
            p.NameLength = WriteUtf16(name, 2048, type.FullName!);
        }

        p.Size = SizeOfHelper.SizeOfType(type);
        p.Blittable = (byte)(BlittableHelper.IsBlittable(type, null) ? 1 : 0);
        return 0;
    }

    /// <summary>
    /// The registered native component a native name stands for, by full name or by type name. A
    /// name no component has returns 1.
    /// </summary>
    public static unsafe int ResolveNativeComponentName(nint args, int sizeBytes)
    {
        if (sizeBytes != Marshal.SizeOf<ResolveNativeComponentNameArgs>())
        {
            Logging.Logging.LogError("ResolveNativeComponentName arguments invalid size: C++ {Actual} != {Expected} C#",
                sizeBytes, Marshal.SizeOf<ResolveNativeComponentNameArgs>());
            return 1;
        }

        var mem = new Memory(args, sizeBytes);
        ref var p = ref mem.ReadRef<ResolveNativeComponentNameArgs>();
        string input;
        fixed (char* name = p.InputName)
        {
            // The length is clamped to 0..2048, so a negative or oversized value never reads past
            // the fixed buffer.
            input = new string(name, 0, Math.Clamp(p.InputNameLength, 0, 2048));
        }

        // Each type is tested against both the full and the short name in registry order. An
        // earlier type whose short name is Foo wins over a later type whose full name is Foo.
        var type = DI.Instance.NativeComponentRegistry.GetComponentTypes()
            .FirstOrDefault(t => t.FullName == input || t.Name == input);
        if (type == null)
        {
            Logging.Logging.LogError("ResolveNativeComponentName: no native component named {Name}", input);
            // The output length is zeroed on a miss, so the caller does not read a stale name.
            p.OutputNameLength = 0;
            return 1;
        }

        fixed (char* name = p.OutputName)
        {
            p.OutputNameLength = WriteUtf16(name, 2048, type.FullName!);
        }

        return 0;
    }

    /// <summary>
    /// Copies UTF-16 code units up to cap and returns the number copied. A cut at cap can split a
    /// surrogate pair, and no terminator is written.
    /// </summary>
    private static unsafe int WriteUtf16(char* dest, int cap, string s)
    {
        var n = Math.Min(s.Length, cap);
        for (var i = 0; i < n; i++)
        {
            dest[i] = s[i];
        }

        return n;
    }

    /// <summary>
    /// Writes the number of registered native components, which is the valid index range for
    /// GetNativeComponentEntry.
    /// </summary>
    public static int GetNativeComponentCount(nint args, int sizeBytes)
    {
        if (sizeBytes != Marshal.SizeOf<int>())
        {
            Logging.Logging.LogError("GetNativeComponentCount arguments invalid size: C++ {Actual} != {Expected} C#",
                sizeBytes, SizeOfHelper<int>.Size);
            return 1;
        }

        var count = DI.Instance.NativeComponentRegistry.GetComponentTypes().Count;
        var argsPtr = new Memory(args, sizeBytes);
        argsPtr.Write(count);
        return 0;
    }

    /// <summary>
    /// Fires for every thrown exception, including ones caught later. Cancellations and HTTP
    /// request failures are skipped so they do not flood the log.
    /// </summary>
    private static void OnFirstChanceException(object? sender, FirstChanceExceptionEventArgs e)
    {
        if (e == null)
        {
            return;
        }

        if (e.Exception is OperationCanceledException or HttpRequestException)
        {
            return;
        }

        Logging.Logging.LogException(e.Exception, "Exception occurred");
    }

    // Snippets built-in to the mod's own assembly plus, if present, a separately compiled
    // OblivionMpCSharpMod.Snippets.dll next to it, loaded in this assembly's own load context.
    // Built lazily on first use.
    private static ManagedSnippetRegistry Snippets => _snippets ??= BuildSnippetRegistry();

    /// <summary>
    /// The mod's own assembly always comes first, and the separate snippet assembly is added only
    /// if it loaded.
    /// </summary>
    private static ManagedSnippetRegistry BuildSnippetRegistry()
    {
        var logger = DI.Instance.Logger;
        var assemblies = new List<Assembly> { typeof(EntryPoint).Assembly };
        var extra = TryLoadSnippetAssembly(logger);
        if (extra != null)
        {
            assemblies.Add(extra);
        }

        return new ManagedSnippetRegistry(logger, assemblies.ToArray());
    }

    /// <summary>
    /// A missing file logs an informational message and a failed load logs a warning; both return
    /// null, which leaves the registry with the mod's built-ins only.
    /// </summary>
    private static Assembly? TryLoadSnippetAssembly(Microsoft.Extensions.Logging.ILogger logger)
    {
        var path = Path.Combine(ModDirectory, SnippetAssemblyFileName);
        try
        {
            if (!File.Exists(path))
            {
                logger.LogInformation("Managed snippet assembly not present ({Path}); C# snippets limited to the " +
                                      "mod built-ins.", path);
                return null;
            }

            // Load into this assembly's own AssemblyLoadContext.
            var context = AssemblyLoadContext.GetLoadContext(typeof(EntryPoint).Assembly)
                          ?? AssemblyLoadContext.Default;
            var assembly = context.LoadFromAssemblyPath(path);
            logger.LogInformation("Loaded managed snippet assembly {Name}.", assembly.GetName().Name);
            return assembly;
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Failed to load the managed snippet assembly {Path}; using mod built-ins only.",
                path);
            return null;
        }
    }

    /// <summary>
    /// Index is input. Found, the name and the parameter types are output.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private unsafe struct SnippetEntryArgs
    {
        public int Index;
        public int Found;
        public int NameLen;

        public fixed byte Name[128]; // UTF-8 qualified name

        public int ParamCount;

        public fixed byte ParamTypes[16]; // one SnippetType byte per parameter
    }

    /// <summary>
    /// Read-only input: a UTF-8 name plus a pointer to ArgCount native values.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private unsafe struct SnippetBeginArgs
    {
        public int NameLen;

        public fixed byte Name[128]; // UTF-8 qualified name

        public int ArgCount;
        public nint ArgsPtr; // SnippetValueNative[ArgCount]
    }

    /// <summary>
    /// The name and arguments are input; everything from Ok onward is output filled by WriteResult.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private unsafe struct SnippetCallArgs
    {
        public int NameLen;

        public fixed byte Name[128]; // UTF-8 qualified name

        public int ArgCount;
        public nint ArgsPtr; // SnippetValueNative[ArgCount]
        public int Ok;
        public int HasReturn;
        public SnippetValueNative Return; // numeric/bool return
        public int ReturnStrLen;

        public fixed byte ReturnStr[512]; // UTF-8 string return

        public int ErrorLen;

        public fixed byte Error[512]; // UTF-8 error message on Ok == 0
    }

    /// <summary>
    /// Done says whether a result is present. The fields after it have the same meaning as the
    /// result fields in SnippetCallArgs.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private unsafe struct SnippetPollArgs
    {
        public int Done;
        public int Ok;
        public int HasReturn;
        public SnippetValueNative Return;
        public int ReturnStrLen;

        public fixed byte ReturnStr[512];

        public int ErrorLen;

        public fixed byte Error[512];
    }

    /// <summary>
    /// The first call to any snippet entry point, this one included, builds the registry.
    /// </summary>
    public static int SnippetCount(nint args, int sizeBytes)
    {
        if (sizeBytes != Marshal.SizeOf<int>())
        {
            Logging.Logging.LogError("SnippetCount invalid size: C++ {Actual} != {Expected} C#",
                sizeBytes, Marshal.SizeOf<int>());
            return 1;
        }

        var argsPtr = new Memory(args, sizeBytes);
        argsPtr.Write(Snippets.Catalog.Count);
        return 0;
    }

    /// <summary>
    /// Encodes the whole string, then copies at most cap bytes and returns the number copied. For
    /// "é", which is 2 bytes, a cap of 1 copies only its first byte.
    /// </summary>
    private static unsafe int WriteUtf8(byte* dest, int cap, string s)
    {
        var bytes = System.Text.Encoding.UTF8.GetBytes(s);
        var n = Math.Min(bytes.Length, cap);
        for (var i = 0; i < n; i++)
        {
            dest[i] = bytes[i];
        }

        return n;
    }

    /// <summary>
    /// The catalogue entry at an index: the snippet's name and parameter types. An index past the
    /// end reports Found = 0.
    /// </summary>
    public static unsafe int SnippetEntry(nint args, int sizeBytes)
    {
        if (sizeBytes != Marshal.SizeOf<SnippetEntryArgs>())
        {
            Logging.Logging.LogError("SnippetEntry invalid size: C++ {Actual} != {Expected} C#",
                sizeBytes, Marshal.SizeOf<SnippetEntryArgs>());
            return 1;
        }

        var mem = new Memory(args, sizeBytes);
        ref var p = ref mem.ReadRef<SnippetEntryArgs>();
        var catalog = Snippets.Catalog;
        // An out-of-range index is not an error: the call reports Found = 0 and returns 0, so a
        // caller can iterate until Found is 0.
        if (p.Index < 0 || p.Index >= catalog.Count)
        {
            p.Found = 0;
            return 0;
        }

        var entry = catalog[p.Index];
        p.Found = 1;
        fixed (byte* name = p.Name)
        {
            p.NameLen = WriteUtf8(name, 128, entry.Name);
        }

        // Only the first 16 parameter types fit the native buffer.
        p.ParamCount = entry.Params.Count;
        for (var i = 0; i < Math.Min(entry.Params.Count, 16); i++)
        {
            p.ParamTypes[i] = (byte)entry.Params[i].Type;
        }

        return 0;
    }

    /// <summary>
    /// Starts a snippet that Step, Poll and Cancel then drive. A run still going is cancelled
    /// first, so only one execution is current.
    /// </summary>
    public static unsafe int SnippetBegin(nint args, int sizeBytes)
    {
        if (sizeBytes != Marshal.SizeOf<SnippetBeginArgs>())
        {
            Logging.Logging.LogError("SnippetBegin invalid size: C++ {Actual} != {Expected} C#",
                sizeBytes, Marshal.SizeOf<SnippetBeginArgs>());
            return 1;
        }

        var mem = new Memory(args, sizeBytes);
        ref var p = ref mem.ReadRef<SnippetBeginArgs>();
        string name;
        fixed (byte* bytes = p.Name)
        {
            // The name length is clamped to the 128-byte buffer before decoding.
            name = System.Text.Encoding.UTF8.GetString(bytes, Math.Clamp(p.NameLen, 0, 128));
        }

        // The previous token is cancelled before it is disposed. The previous execution is dropped
        // when it is replaced, so its result is never polled.
        _currentCts?.Cancel();
        _currentCts?.Dispose();
        _currentCts = new CancellationTokenSource();
        // Reads ArgCount native values from ArgsPtr; the new execution then needs SnippetStep
        // calls and is collected with SnippetPoll.
        _currentExecution = Snippets.Begin(name, ReadSnippetArgs(p.ArgsPtr, p.ArgCount), _currentCts.Token);
        return 0;
    }

    /// <summary>
    /// Runs a synchronous snippet to its end and writes its result the way SnippetPoll does.
    /// </summary>
    public static unsafe int SnippetCall(nint args, int sizeBytes)
    {
        if (sizeBytes != Marshal.SizeOf<SnippetCallArgs>())
        {
            Logging.Logging.LogError("SnippetCall invalid size: C++ {Actual} != {Expected} C#",
                sizeBytes, Marshal.SizeOf<SnippetCallArgs>());
            return 1;
        }

        var mem = new Memory(args, sizeBytes);
        ref var p = ref mem.ReadRef<SnippetCallArgs>();
        string name;
        fixed (byte* bytes = p.Name)
        {
            name = System.Text.Encoding.UTF8.GetString(bytes, Math.Clamp(p.NameLen, 0, 128));
        }

        // The call uses CancellationToken.None, so SnippetCancel cannot reach it. It returns only
        // once the result is available.
        var result = Snippets.Invoke(name, ReadSnippetArgs(p.ArgsPtr, p.ArgCount), CancellationToken.None);
        fixed (byte* returnStr = p.ReturnStr, error = p.Error)
        {
            WriteResult(result, ref p.Ok, ref p.HasReturn, ref p.Return, ref p.ReturnStrLen, returnStr, ref p.ErrorLen, error);
        }

        return 0;
    }

    /// <summary>
    /// A count of zero gives an empty list without reading the pointer, and a negative count makes
    /// the List constructor throw.
    /// </summary>
    private static unsafe List<SnippetArgValue> ReadSnippetArgs(nint argsPtr, int count)
    {
        var values = new List<SnippetArgValue>(count);
        for (var i = 0; i < count; i++)
        {
            values.Add(SnippetInterop.ToManaged(((SnippetValueNative*)argsPtr)[i]));
        }

        return values;
    }

    /// <summary>
    /// Advances the current execution; with none it does nothing. Neither the size nor the argument
    /// block is checked.
    /// </summary>
    public static int SnippetStep(nint args, int sizeBytes)
    {
        _currentExecution?.Step();
        return 0;
    }

    public static unsafe int SnippetPoll(nint args, int sizeBytes)
    {
        if (sizeBytes != Marshal.SizeOf<SnippetPollArgs>())
        {
            Logging.Logging.LogError("SnippetPoll invalid size: C++ {Actual} != {Expected} C#",
                sizeBytes, Marshal.SizeOf<SnippetPollArgs>());
            return 1;
        }

        var mem = new Memory(args, sizeBytes);
        ref var p = ref mem.ReadRef<SnippetPollArgs>();
        // While the run is unfinished, only Done is written and the result fields keep whatever
        // the caller put there.
        if (_currentExecution == null || !_currentExecution.IsComplete)
        {
            p.Done = 0;
            return 0;
        }

        // The result can be taken only once. After the execution and token source are cleared,
        // later polls report Done = 0 until the next SnippetBegin.
        var result = _currentExecution.Result;
        _currentExecution = null;
        _currentCts?.Dispose();
        _currentCts = null;

        p.Done = 1;
        fixed (byte* returnStr = p.ReturnStr, error = p.Error)
        {
            WriteResult(result, ref p.Ok, ref p.HasReturn, ref p.Return, ref p.ReturnStrLen, returnStr, ref p.ErrorLen, error);
        }

        return 0;
    }

    /// <summary>
    /// Writes a finished snippet's result into the fields SnippetPoll and SnippetCall share.
    /// </summary>
    private static unsafe void WriteResult(SnippetCallResult result, ref int ok, ref int hasReturn,
        ref SnippetValueNative ret, ref int returnStrLen, byte* returnStr, ref int errorLen, byte* error)
    {
        // On failure only Ok and the error text are written, and HasReturn and Return keep their
        // previous contents. A null error becomes "snippet failed".
        if (!result.Ok)
        {
            ok = 0;
            errorLen = WriteUtf8(error, 512, result.Error ?? "snippet failed");
            return;
        }

        ok = 1;
        // Three cases: no return value, a string return carried in returnStr, or a numeric or bool
        // value written into ret.
        if (result.Return == null)
        {
            hasReturn = 0;
        }
        else if (result.Return.Type == SnippetType.WString)
        {
            hasReturn = 1;
            // Only the Type of ret is set for a string; the text goes into returnStr, truncated to
            // 512 bytes.
            ret.Type = (byte)SnippetType.WString;
            returnStrLen = WriteUtf8(returnStr, 512, (string)result.Return.Value);
        }
        else
        {
            hasReturn = 1;
            SnippetInterop.WriteNumericReturn(ref ret, result.Return);
        }
    }

    /// <summary>
    /// Only signals the token; the execution stays current until SnippetPoll sees it complete. With
    /// no run, it does nothing.
    /// </summary>
    public static int SnippetCancel(nint args, int sizeBytes)
    {
        _currentCts?.Cancel();
        return 0;
    }
}
