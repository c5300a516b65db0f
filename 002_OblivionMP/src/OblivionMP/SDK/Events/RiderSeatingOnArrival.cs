/*
 * Each tick, scans Npc entities that have a mapped pawn and tracks which horse pawns are ridden by
 * a remote player, meaning a set rider, a RiderRefId of 0, and not the local player. When that
 * rider's main-character pawn appears or changes, it sends a DockEvent pairing the rider pawn with
 * the horse pawn. State carried across ticks is _ridesByHorsePawn, keyed by horse pawn, and two
 * swapped sets of unridden horse pawns for this tick and the previous one. A horse that was
 * unridden last tick and is ridden now counts as newly loaded: the rider pawn present at that
 * moment is recorded without seating. Rides whose horse is not ridden this tick are dropped at the
 * end.
 */
using System.Runtime.InteropServices;
using BraviLor.Api.Idents;
using BraviLor.Api.Mapping.Events;
using BraviLor.Relay.Common.Oblivion.ECS.Values;
using BraviLor.SDK.Attributes;
using BraviLor.SDK.Client.Entities;
using BraviLor.SDK.Services;
using OblivionMpCSharpMod.GameEvents;
using OblivionMpCSharpMod.State;
using OblivionMP.SDK.Archetypes.Mixins;
using OblivionMP.SDK.Common.Archetypes;
using OblivionMP.SDK.Common.Archetypes.Mixins;
using Microsoft.Extensions.Logging;

namespace OblivionMP.SDK.Events;

/// <summary>
/// Seats another player's character on the Npc it rides once that character's pawn turns up, by sending a
/// <see cref="DockEvent"/> for the rider's pawn and the horse's pawn.
/// </summary>
[Service]
internal sealed class RiderSeatingOnArrival(IMappedEventManager eventManager, IEntities entities, OblivionMpPawnState pawnState, OblivionMpPlayerState playerState, ILogger logger) : IUpdatingService
{
    /// <summary>
    /// Per-horse record; comparing RiderPawn with the current pawn is what detects an arrival.
    /// </summary>
    private struct Ride
    {
        /// <summary>
        /// A different rider on the same horse pawn resets the whole record.
        /// </summary>
        public required PlayerId Rider;

        /// <summary>
        /// The rider's pawn last seen for this ride; <see cref="IntPtr.Zero"/> when it was not recorded at the
        /// horse's load.
        /// </summary>
        public required IntPtr RiderPawn;
    }

    void IService.Switched(bool enabled) { }

    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    internal static class Registration
    {
        private static bool _registered;

        [System.Runtime.CompilerServices.ModuleInitializer]
        public static void Register()
        {
            if (_registered)
                return;

            _registered = true;
            ServiceRegistry.Register<RiderSeatingOnArrival>(100, null, null);
        }
    }

    public bool Enabled => _switch.On;
    ServiceSwitch IService.Switch => _switch;

    private UpdateTime Time { get; set; }

    void IUpdatingService.Update(in UpdateTime time)
    {
        // While switched off, nothing runs, so the sets and ride records stay as they were until
        // the next enabled tick.
        if (!Enabled)
            return;

        Time = time;
        Update();
    }

    private void Update()
    {
        // The previous tick's unridden set becomes _horsesUnriddenLastTick and the older set is
        // cleared for reuse, so no set is allocated per tick.
        _horsesRiddenNow.Clear();
        (_horsesUnriddenNow, _horsesUnriddenLastTick) = (_horsesUnriddenLastTick, _horsesUnriddenNow);
        _horsesUnriddenNow.Clear();

        foreach (var npc in entities.Query<Npc>())
        {
            // Npcs skipped here land in neither set, so any ride record for their pawn is removed
            // at the end of this tick.
            if (!npc.TryAs<MappedActor>(out var actor) || actor.Pawn == IntPtr.Zero)
                continue;

            var riddenBy = npc.As<RiddenBy>();
            if (riddenBy.Rider == PlayerId.Invalid)
            {
                // Recorded so the next tick can tell whether a ridden horse has just loaded.
                _horsesUnriddenNow.Add(actor.Pawn);
                continue;
            }

            // Such a horse is not added to _horsesRiddenNow, so it also loses its ride record this
            // tick.
            if (riddenBy.RiderRefId != 0)
                continue;

            if (playerState.LocalPlayerId == riddenBy.Rider)
                continue;

            // Marks the ride as live so the cleanup below keeps its record.
            _horsesRiddenNow.Add(actor.Pawn);

            var riderPawn = GetRiderPawn(riddenBy.Rider);

            // The rider's pawn is only recorded up front when the horse has just loaded; otherwise seeing it later seats the rider.
            ref var ride = ref CollectionsMarshal.GetValueRefOrAddDefault(_ridesByHorsePawn, actor.Pawn, out var seen);
            // Trace: if the horse was in last tick's unridden set and rider pawn P exists,
            // RiderPawn becomes P, the check below is false, and no event is sent. If the horse
            // was first seen already ridden, RiderPawn becomes Zero, so a nonzero P sends the
            // event in this same tick.
            if (!seen || ride.Rider != riddenBy.Rider)
            {
                var horseNewlyLoaded = _horsesUnriddenLastTick.Contains(actor.Pawn);
                ride = new Ride { Rider = riddenBy.Rider, RiderPawn = horseNewlyLoaded ? riderPawn : IntPtr.Zero };
            }

            // Fires once per new pawn value. RiderPawn is updated even when no entity is found for
            // it, so the same pawn is not retried later.
            if (riderPawn != IntPtr.Zero && ride.RiderPawn != riderPawn)
            {
                ride.RiderPawn = riderPawn;

                if (pawnState.GetEntityByPawn(riderPawn) is { } riderEntity)
                {
                    logger.LogInformation("{Rider} already rides horse {RefId:X} here, seating their character that just arrived", riddenBy.Rider, npc.RefId);
                    var dockEvent = new DockEvent(
                        riderPawn,
                        actor.Pawn,
                        uint.MaxValue,
                        uint.MaxValue,
                        SitSleepState.SittingOnFurnitureToEat,
                        uint.MaxValue
                    );
                    // Sent on behalf of the rider's entity as resolved from its pawn by pawnState.
                    eventManager.InvokeInGameIfApplicable(ref dockEvent, riderEntity);
                }
            }
        }

        // Any horse not marked ridden this tick loses its record, whether it was unridden,
        // skipped, or missing a pawn, so a later ride starts fresh.
        _horsesNoLongerRidden.Clear();
        foreach (var horse in _ridesByHorsePawn.Keys)
            if (!_horsesRiddenNow.Contains(horse))
                _horsesNoLongerRidden.Add(horse);

        foreach (var horse in _horsesNoLongerRidden)
            _ridesByHorsePawn.Remove(horse);
    }

    private readonly Dictionary<IntPtr, Ride> _ridesByHorsePawn = [];
    private readonly HashSet<IntPtr> _horsesRiddenNow = [];
    private readonly List<IntPtr> _horsesNoLongerRidden = [];
    /// <summary>
    /// Swapped with _horsesUnriddenLastTick at the start of each tick.
    /// </summary>
    private HashSet<IntPtr> _horsesUnriddenNow = [];
    private HashSet<IntPtr> _horsesUnriddenLastTick = [];
    private readonly ServiceSwitch _switch = new();


    /// <summary>
    /// Zero when the player has no MainCharacter entity or that entity is not a MappedActor.
    /// </summary>
    private IntPtr GetRiderPawn(PlayerId rider)
        => entities.TryLookup<MainCharacter, PlayerId>(rider, out var riderCharacter)
           && riderCharacter.TryAs<MappedActor>(out var riderActor)
            ? riderActor.Pawn
            : IntPtr.Zero;
}
