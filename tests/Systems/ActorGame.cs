/*
 * Create empties the static log and status map and binds a fresh OblivionMpEntityActorState to the
 * static cdecl functions below, so each test begins from empty shared state. Calls holds text
 * lines that tests compare exactly, and Status maps an entity id to the StatusKind that
 * GetEntityStatus reports back to the state. LocalPlayerRefId is what the state is given as the
 * local player's ref.
 */
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Friflo.Engine.ECS;
using Microsoft.Extensions.Logging.Abstractions;
using OblivionMpCSharpMod.State;
using static OblivionMpCSharpMod.State.OblivionMpEntityActorState;

namespace OblivionMpCSharpMod.Tests.Systems;

/// <summary>
/// The game's side of <see cref="OblivionMpEntityActorState"/> for the tests: it notes each call,
/// starts spawns as pending and despawns what it has. Tests using it share its state, so they run
/// one at a time in the <see cref="ActorGameCollection"/>.
/// </summary>
internal static unsafe class ActorGame
{
    /// <summary>
    /// Tests match each line's text exactly, e.g. "spawn 5 00000007 at &lt;4, 5, 0&gt;", so
    /// changing a format string here breaks those assertions.
    /// </summary>
    public static readonly List<string> Calls = [];
    /// <summary>
    /// An id with no entry reads as default(StatusKind) through GetValueOrDefault.
    /// </summary>
    public static readonly Dictionary<int, StatusKind> Status = [];
    /// <summary>
    /// Create does not reset this field, so a value set by one test stays for the tests after it.
    /// </summary>
    public static uint LocalPlayerRefId;

    public static OblivionMpEntityActorState Create()
    {
        // Tests assume Calls holds only what their own updates caused, which this clearing
        // provides.
        Calls.Clear();
        Status.Clear();
        var state = new OblivionMpEntityActorState(NullLogger.Instance);
        // Target is a dummy nonzero pointer that no function here reads; every entry of the
        // binding points at a static method below.
        state.BindNative(new OblivionMpEntityActorState.NativeBinding
        {
            Target = (void*)1,
            GetLocalPlayerPawn = &GetLocalPlayerPawn,
            GetLocalPlayerRefId = &GetLocalPlayerRefId,
            GetActorTransform = &GetActorTransform,
            StartSpawnEntityActor = &StartSpawnEntityActor,
            TryDespawnActorForEntity = &TryDespawnActorForEntity,
            GetEntityActor = &GetEntityActor,
            SetEntityActor = &SetEntityActor,
            ClearEntityActor = &ClearEntityActor,
            GetEntityRefId = &GetEntityRefId,
            GetEntityStatus = &GetEntityStatus,
            DisableRef = &DisableRef,
            BringRef = &BringRef,
            KeepActorOnDelete = &KeepActorOnDelete,
            TakeKeptRefId = &TakeKeptRefId,
            ForgetKeptActor = &ForgetKeptActor,
            KeepRef = &KeepRef,
        });
        return state;
    }

    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
    private static nint GetLocalPlayerPawn(void* target) => 0x14;

    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
    private static uint GetLocalPlayerRefId(void* target) => LocalPlayerRefId;

    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
    private static void GetActorTransform(void* target, nint actor, Vector3* position, float* rotation) { }

    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
    private static void StartSpawnEntityActor(void* target, RawEntity entity, uint formId, int count, Vector3 position,
        float rotation, int level)
    {
        // The form id prints as eight hex digits, so form 7 appears as 00000007.
        Calls.Add($"spawn {entity.Id} {formId:X8} at {position}");
        // The entity is left Pending; it becomes Attached only when SetEntityActor is called
        // later.
        Status[entity.Id] = StatusKind.Pending;
    }

    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
    private static int TryDespawnActorForEntity(void* target, RawEntity entity)
    {
        // An id already marked Despawned returns 0 and logs nothing, so a second despawn of one
        // entity is not recorded; any other status, or none, is despawned and returns 1.
        if (Status.GetValueOrDefault(entity.Id) == StatusKind.Despawned)
            return 0;
        Calls.Add($"despawn {entity.Id}");
        Status[entity.Id] = StatusKind.Despawned;
        return 1;
    }

    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
    private static nint GetEntityActor(void* target, RawEntity entity) => 0x1000 + entity.Id;

    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
    private static void SetEntityActor(void* target, RawEntity entity, nint actor, uint refId, int wasKept)
    {
        Calls.Add($"attach {entity.Id} 0x{actor:X} {refId:X8}");
        Status[entity.Id] = StatusKind.Attached;
    }

    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
    private static void ClearEntityActor(void* target, RawEntity entity) => Status[entity.Id] = StatusKind.Despawned;

    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
    private static uint GetEntityRefId(void* target, RawEntity entity) => 0x7000u + (uint)entity.Id;

    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
    private static StatusKind GetEntityStatus(void* target, RawEntity entity) => Status.GetValueOrDefault(entity.Id);

    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
    private static void DisableRef(void* target, uint refId) => Calls.Add($"disable {refId:X8}");

    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
    private static void BringRef(void* target, uint refId, Vector3 position, int positionMatters)
        => Calls.Add($"bring {refId:X8}");

    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
    private static void KeepActorOnDelete(void* target, RawEntity entity, uint serverRefId)
        => Calls.Add($"keep {entity.Id} as {serverRefId:X8}");

    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
    private static uint TakeKeptRefId(void* target, uint serverRefId) => 0;

    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
    private static void ForgetKeptActor(void* target, uint serverRefId) => Calls.Add($"forget kept {serverRefId:X8}");

    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
    private static void KeepRef(void* target, uint refId) { }
}

/// <summary>
/// An empty marker type; xUnit groups tests by this name, so it must match the string in each
/// Collection attribute that uses it.
/// </summary>
[CollectionDefinition(nameof(ActorGameCollection))]
public class ActorGameCollection;
