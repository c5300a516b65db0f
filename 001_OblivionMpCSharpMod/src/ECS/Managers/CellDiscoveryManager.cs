using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using OblivionMpCSharpMod.RPC;
using BraviLor.Api.Attributes;
using BraviLor.Api.Idents;
using BraviLor.Relay.Common.Oblivion.Rpc.Values;
using BraviLor.SDK.Client.Relay;
using BraviLor.SDK.Client.Relay.State;

namespace OblivionMpCSharpMod.ECS.Managers;

/// <summary>
/// Tells the server what the game finds in cells the server does not know yet: their actors, their
/// leveled spawn points, the leveled lists of the load order, that a cell is fully reported, and the
/// actors standing in a cell that no networked entity holds. The game finds them; this manager adds
/// the current area and sends them.
/// </summary>
internal class CellDiscoveryManager
{
    private readonly RpcHandlers _rpc;
    private readonly HotSwappableRelayClient _relayClient;
    private readonly ClientState _clientState;
    private readonly ILogger _logger;
    private NativeBinding _binding;
    /// <summary>Reused for each notification, so the refs are copied without allocating.</summary>
    private uint[] _refIds = new uint[64];

    public CellDiscoveryManager(RpcHandlers rpc, HotSwappableRelayClient relayClient, ClientState clientState, ILogger logger)
    {
        _rpc = rpc;
        _relayClient = relayClient;
        _clientState = clientState;
        _logger = logger;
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
    /// The handle keeps this manager reachable while the game holds the pointer. Each call
    /// allocates a new one.
    /// </summary>
    public unsafe ManagedBinding GetManagedBinding() => new()
    {
        ManagedTarget = GCHandle.ToIntPtr(GCHandle.Alloc(this)),
        CellActorsDiscovered = &CellActorsDiscoveredNative,
        CellSpawnersDiscovered = &CellSpawnersDiscoveredNative,
        LeveledListsDiscovered = &LeveledListsDiscoveredNative,
        CellDiscovered = &CellDiscoveredNative,
        UnmappedActorFound = &UnmappedActorFoundNative,
    };

    /// <summary>
    /// Hands the game the local refs that networked entities hold. The game reports each actor it
    /// has loaded outside that set through <see cref="ManagedBinding.UnmappedActorFound"/>, during
    /// this call.
    /// </summary>
    public unsafe void NotifyUnmappedActors(HashSet<uint> refIdsWithEntities)
    {
        if (_refIds.Length < refIdsWithEntities.Count)
            _refIds = new uint[Math.Max(refIdsWithEntities.Count, _refIds.Length * 2)];
        refIdsWithEntities.CopyTo(_refIds);

        fixed (uint* refIds = _refIds)
        {
            _binding.NotifyUnmappedActors(_binding.Target, refIds, refIdsWithEntities.Count);
        }
    }

    /// <summary>
    /// Discoveries name a cell of the area this client is in. Outside an area there is no cell to
    /// name, and the game reports the cell again once it is entered within one.
    /// </summary>
    private bool TryGetCell(CellId cell, string what, out FullCellId fullCell)
    {
        if (_clientState.CurrentAreaId is not { } area)
        {
            _logger.LogWarning("Discovered {What} of cell {Cell} outside any area, not sent", what, cell);
            fullCell = default;
            return false;
        }

        fullCell = new FullCellId(area, cell);
        return true;
    }

    /// <summary>
    /// The game's arrays live only for the call, so each is copied before the send is scheduled on
    /// the relay client.
    /// </summary>
    private unsafe void OnCellActorsDiscovered(CellId cell, DiscoveredCellActor* actors, int count)
    {
        if (!TryGetCell(cell, "actors", out var fullCell)) return;
        var data = new DiscoveredCellActorsData { Actors = [.. new ReadOnlySpan<DiscoveredCellActor>(actors, count)] };
        _relayClient.Scheduler.Schedule(static (_, rpc, c, d) => rpc.SendDiscoveredCellActors(c, d), _rpc, fullCell, data);
    }

    private unsafe void OnCellSpawnersDiscovered(CellId cell, DiscoveredCellSpawner* spawners, int count)
    {
        if (!TryGetCell(cell, "spawners", out var fullCell)) return;
        var data = new DiscoveredCellSpawnersData { Spawners = [.. new ReadOnlySpan<DiscoveredCellSpawner>(spawners, count)] };
        _relayClient.Scheduler.Schedule(static (_, rpc, c, d) => rpc.SendDiscoveredCellSpawners(c, d), _rpc, fullCell, data);
    }

    /// <summary>Leveled lists belong to the load order, not to a cell, so no area is needed.</summary>
    private unsafe void OnLeveledListsDiscovered(DiscoveredLeveledList* lists, int listCount,
        DiscoveredLeveledListEntry* entries, int entryCount)
    {
        var data = new DiscoveredLeveledListsData
        {
            Lists = [.. new ReadOnlySpan<DiscoveredLeveledList>(lists, listCount)],
            Entries = [.. new ReadOnlySpan<DiscoveredLeveledListEntry>(entries, entryCount)],
        };
        _relayClient.Scheduler.Schedule(static (_, rpc, d) => rpc.SendDiscoveredLeveledLists(d), _rpc, data);
    }

    /// <summary>Comes after the cell's actors and spawners, so the server marks a cell it holds in full.</summary>
    private void OnCellDiscovered(CellId cell)
    {
        if (!TryGetCell(cell, "the end", out var fullCell)) return;
        _relayClient.Scheduler.Schedule(static (_, rpc, c) => rpc.SendMarkCellDiscovered(c), _rpc, fullCell);
    }

    private void OnUnmappedActorFound(CellId cell, uint refId)
    {
        if (!TryGetCell(cell, "an actor without entity", out var fullCell)) return;
        _relayClient.Scheduler.Schedule(static (_, rpc, c, r) => rpc.SendDiscoveredUnmappedActor(c, r), _rpc, fullCell, refId);
    }

    // Each entry from the game catches everything: an exception escaping an UnmanagedCallersOnly
    // entry ends the process.

    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
    private static unsafe void CellActorsDiscoveredNative(nint target, CellId cell, DiscoveredCellActor* actors, int count)
    {
        try { Self(target).OnCellActorsDiscovered(cell, actors, count); }
        catch (Exception e) { LogFromGame(e, nameof(ManagedBinding.CellActorsDiscovered)); }
    }

    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
    private static unsafe void CellSpawnersDiscoveredNative(nint target, CellId cell, DiscoveredCellSpawner* spawners, int count)
    {
        try { Self(target).OnCellSpawnersDiscovered(cell, spawners, count); }
        catch (Exception e) { LogFromGame(e, nameof(ManagedBinding.CellSpawnersDiscovered)); }
    }

    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
    private static unsafe void LeveledListsDiscoveredNative(nint target, DiscoveredLeveledList* lists, int listCount,
        DiscoveredLeveledListEntry* entries, int entryCount)
    {
        try { Self(target).OnLeveledListsDiscovered(lists, listCount, entries, entryCount); }
        catch (Exception e) { LogFromGame(e, nameof(ManagedBinding.LeveledListsDiscovered)); }
    }

    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
    private static void CellDiscoveredNative(nint target, CellId cell)
    {
        try { Self(target).OnCellDiscovered(cell); }
        catch (Exception e) { LogFromGame(e, nameof(ManagedBinding.CellDiscovered)); }
    }

    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
    private static void UnmappedActorFoundNative(nint target, CellId cell, uint refId)
    {
        try { Self(target).OnUnmappedActorFound(cell, refId); }
        catch (Exception e) { LogFromGame(e, nameof(ManagedBinding.UnmappedActorFound)); }
    }

    private static CellDiscoveryManager Self(nint target) => (CellDiscoveryManager)GCHandle.FromIntPtr(target).Target!;

    private static void LogFromGame(Exception e, string entry) => Logging.Logging.LogException(e, $"Exception in {entry}");

    /// <summary>
    /// Handed to the game by value; each function takes <see cref="ManagedTarget"/> first. The
    /// arrays are the game's and only read during the call.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct ManagedBinding
    {
        public nint ManagedTarget;

        /// <summary>(target, cell, actors, count).</summary>
        public delegate* unmanaged[Cdecl]<nint, CellId, DiscoveredCellActor*, int, void> CellActorsDiscovered;

        /// <summary>(target, cell, spawners, count).</summary>
        public delegate* unmanaged[Cdecl]<nint, CellId, DiscoveredCellSpawner*, int, void> CellSpawnersDiscovered;

        /// <summary>(target, lists, list count, entries of all lists, entry count).</summary>
        public delegate* unmanaged[Cdecl]<nint, DiscoveredLeveledList*, int, DiscoveredLeveledListEntry*, int, void> LeveledListsDiscovered;

        /// <summary>(target, cell): everything of the cell has been reported.</summary>
        public delegate* unmanaged[Cdecl]<nint, CellId, void> CellDiscovered;

        /// <summary>(target, cell, refId): a loaded actor that no networked entity holds.</summary>
        public delegate* unmanaged[Cdecl]<nint, CellId, uint, void> UnmappedActorFound;
    }

    /// <summary>The game's side; the target is handed back as the first argument.</summary>
    [DeriveNativeBinding]
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct NativeBinding
    {
        public void* Target;

        /// <summary>(target, refIds with entities, count).</summary>
        public delegate* unmanaged[Cdecl]<void*, uint*, int, void> NotifyUnmappedActors;

        public readonly bool IsValid => Target != null && NotifyUnmappedActors != null;

        public readonly void EnsureValid() => EnsureValid(nameof(NativeBinding));

        public readonly void EnsureValid(string path)
        {
            if (Target == null) throw new InvalidOperationException($"{path}.{nameof(Target)} is null");
            if (NotifyUnmappedActors == null) throw new InvalidOperationException($"{path}.{nameof(NotifyUnmappedActors)} is null");
        }
    }
}
