/*
 * Bridges local gameplay events and relay messages for a multiplayer client. Local melee hits,
 * deaths, bow releases, projectile aim updates and group time-skip requests are caught through
 * event-manager registrations made in OnScopeStart. Their pawn pointers become network ids, and
 * the fields are written into relay messages whose code is the contract value plus
 * ServerRpcManifest.ClientOffset. Incoming messages with those five codes reach OnClientEvent,
 * which subtracts the offset, reads the fields in their written order and queues the matching On
 * handler on the game thread. Each On handler maps the ids back to pawns and raises the in-game
 * event.
 */
using System;
using System.ComponentModel;
using System.Numerics;
using System.Runtime.CompilerServices;
using BraviLor.Api.Idents;
using BraviLor.Api.Mapping.Events;
using BraviLor.Api.Mapping.Tags;
using BraviLor.Api.Multiplayer.Client;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Api.Multiplayer.ECS.Managers;
using BraviLor.Api.Multiplayer.ECS.Values;
using BraviLor.Api.Multiplayer.Protocol;
using BraviLor.Api.Multiplayer.Protocol.Enums;
using BraviLor.Api.Multiplayer.RPC;
using BraviLor.Api.ECS.Worlds;
using BraviLor.Relay.Common.Oblivion.ECS.Components;
using BraviLor.SDK.Attributes;
using Friflo.Engine.ECS;
using Microsoft.Extensions.Logging;
using OblivionMP.SDK.Common;
using OblivionMpCSharpMod;
using OblivionMpCSharpMod.GameEvents;
using OblivionMpCSharpMod.GameEvents.Values;
using OblivionMpCSharpMod.Resources;
using OblivionMpCSharpMod.State;
using LiteNetLib;
using LiteNetLib.Utils;

namespace OblivionMP.SDK.Rpc;

/// <summary>
/// Each contract has a public Send method that writes a message and a private On method whose
/// parameters follow the same wire layout.
/// </summary>
[RpcHandlersFor(typeof(GameplayRpcContracts))]
internal class GameplayRpcHandlers : RpcBase
{
    /// <summary>
    /// Resolves a pawn pointer to its ECS entity, which becomes the context when events from remote
    /// messages are raised.
    /// </summary>
    readonly OblivionMpPawnState                   _pawnState;
    /// <summary>
    /// Maps pawn pointers to network ids for sending and network ids back to pawns for receiving.
    /// </summary>
    readonly OblivionMpNetworkedEntityState        _networkedEntityState;
    readonly IMappedEventManager                   _eventManager;
    readonly NativeHudControl                      _hud;
    readonly ILogger                               _logger;
    /// <summary>
    /// Queried for player activity in the busy check and for the area scope in the master check.
    /// </summary>
    readonly Store                                 _world;
    /// <summary>
    /// Tells which player owns an entity, so the local player's avatar can be left out of the busy
    /// check.
    /// </summary>
    readonly NetworkedOwnershipManager             _networkedOwnershipManager;

    public GameplayRpcHandlers(
        OblivionMpPawnState                  pawnState,
        OblivionMpNetworkedEntityState       networkedEntityState,
        IMappedEventManager                  eventManager,
        NativeHudControl                     hud,
        ILogger                              logger,
        Store                                world,
        NetworkedOwnershipManager            networkedOwnershipManager)
    {
        _pawnState            = pawnState;
        _networkedEntityState = networkedEntityState;
        _eventManager         = eventManager;
        _hud                  = hud;
        _logger               = logger;
        _world                = world;
        _networkedOwnershipManager = networkedOwnershipManager;
    }

    /// <summary>
    /// The base setup runs first. Each lambda gets the handler instance as its self argument and
    /// never references this directly.
    /// </summary>
    public override void OnScopeStart()
    {
        base.OnScopeStart();
        _eventManager.RegisterEcsEventHandler<MeleeHitEvent, GameplayRpcHandlers>(
            (@event, self) => self.SendMeleeHit(@event), this);
        _eventManager.RegisterEcsEventHandler<CharacterDiedEvent, GameplayRpcHandlers>(
            (@event, self) => self.SendCharacterDied(@event), this);
        _eventManager.RegisterEcsEventHandler<BowReleaseEvent, GameplayRpcHandlers>(
            (@event, self) => self.SendBowRelease(@event), this);
        _eventManager.RegisterEcsEventHandler<ProjectileAimUpdateEvent, GameplayRpcHandlers>(
            (@event, self) => self.SendProjectileAimUpdate(@event), this);
        _eventManager.RegisterEcsEventHandler<GroupTimeSkipRequestEvent, GameplayRpcHandlers>(
            (@event, self) => self.RequestGroupTimeSkip(@event), this);
    }

    /// <summary>
    /// Both pawns must have network ids, or the hit is dropped; TryGetNetworkId has already logged
    /// the failure. The power-attack byte becomes a bool, so any nonzero value counts as true.
    /// </summary>
    void SendMeleeHit(MeleeHitEvent hit)
    {
        _logger.LogDebug("Sending melee hit with attacker {AttackerPtr} and struck {StruckPtr}",
            hit.Attacker, hit.Struck);
        // The || short-circuits: when the attacker lookup fails, the struck pawn is not looked up,
        // and only one error is logged.
        if (!TryGetNetworkId(hit.Attacker, "melee hit attacker", out var attacker) ||
            !TryGetNetworkId(hit.Struck, "melee hit struck", out var struck))
        {
            return;
        }

        SendMeleeHit(attacker, struck, hit.IsPowerAttack != 0, hit.CritDamageMultiplier, hit.ActionIndex);
    }

    /// <summary>
    /// A death whose pawn has no network id is logged and then not sent.
    /// </summary>
    void SendCharacterDied(CharacterDiedEvent death)
    {
        _logger.LogDebug("Sending death of character {CharacterPtr}", death.Actor);
        if (TryGetNetworkId(death.Actor, "dead character", out var character))
        {
            SendCharacterDied(character);
        }
    }

    /// <summary>
    /// The IsSwimming byte is turned into a bool in the same way. Spawn position, draw duration and
    /// action index pass through unchanged.
    /// </summary>
    void SendBowRelease(BowReleaseEvent release)
    {
        _logger.LogDebug("Sending bow release with shooter {ShooterPtr} dir={Dir} actionIndex={ActionIndex}",
            release.Shooter, release.Direction, release.ActionIndex);
        if (TryGetNetworkId(release.Shooter, "bow shooter", out var shooter))
        {
            SendBowRelease(shooter, release.Direction, release.SpawnPosition, release.DrawDuration,
                release.IsSwimming != 0, release.ActionIndex);
        }
    }

    /// <summary>
    /// Only the caster is mapped to a network id; the aim and spawn vectors and the cast index are
    /// sent as they are.
    /// </summary>
    void SendProjectileAimUpdate(ProjectileAimUpdateEvent update)
    {
        _logger.LogDebug("Sending projectile aim update with caster {CasterPtr} aimDir={AimDir} castIndex={CastIndex}",
            update.Caster, update.AimDirection, update.CastIndex);
        if (TryGetNetworkId(update.Caster, "projectile aim update caster", out var caster))
        {
            SendProjectileAimUpdate(caster, update.AimDirection, update.SpawnPosition, update.CastIndex);
        }
    }

    /// <summary>
    /// The skip is refused while another player is in combat or dialogue, and a centered HUD
    /// message is shown. Otherwise the result event is raised locally first and the request is then
    /// broadcast. Receivers apply it only when they are the area master.
    /// </summary>
    void RequestGroupTimeSkip(GroupTimeSkipRequestEvent request)
    {
        var busy = FindGroupBusyReason();
        if (busy != GroupActionRejectReason.None)
        {
            _logger.LogInformation("Group time-skip blocked: {Reason}", busy);
            _hud.ShowMessage(GroupBusyText(busy), MessagePosition.Center, 4f);
        }
        else
        {
            _logger.LogInformation("Group time-skip to gameHour={GameHour} days={Days}",
                request.GameHour, request.GameDaysPassed);
            var local = new GroupTimeSkipResultEvent(request.GameHour, request.GameDaysPassed, request.TimeScale);
            _eventManager.InvokeInGameIfApplicable(ref local, new EmptyContext());
            SendGroupTimeSkip(request.GameHour, request.GameDaysPassed, request.TimeScale);
        }
    }

    /// <summary>
    /// Only the two busy reasons have texts, and None or any other value throws. Callers must
    /// therefore rule out None first, as RequestGroupTimeSkip does.
    /// </summary>
    static string GroupBusyText(GroupActionRejectReason reason) => reason switch
    {
        GroupActionRejectReason.PlayerInCombat   => BuiltinTexts.GroupActionPlayerInCombat,
        GroupActionRejectReason.PlayerInDialogue => BuiltinTexts.GroupActionPlayerInDialogue,
        _ => throw new ArgumentOutOfRangeException(nameof(reason), reason, "Not a group busy reason")
    };

    /// <summary>
    /// On failure the id is default and an error naming the role is logged, so callers only need to
    /// return.
    /// </summary>
    bool TryGetNetworkId(nint pawn, string what, out NetworkId networkId)
    {
        if (_networkedEntityState.GetNetworkIdByPawn(pawn) is { } found)
        {
            networkId = found;
            return true;
        }

        _logger.LogError("No network id for {What} {Ptr}", what, pawn);
        networkId = default;
        return false;
    }

    /// <summary>
    /// Works in two steps: the network id gives a pawn pointer, where zero means unknown, and the
    /// pawn gives an entity. When only the second step fails, entity is default but pawn still
    /// holds the nonzero pointer.
    /// </summary>
    bool TryFindPawn(NetworkId networkId, string what, out nint pawn, out Entity entity)
    {
        entity = default;
        pawn   = _networkedEntityState.GetPawnByNetworkId(networkId);
        if (pawn == nint.Zero)
        {
            _logger.LogError("No pawn for {What} {Id}", what, networkId);
            return false;
        }

        if (_pawnState.GetEntityByPawn(pawn) is not { } found)
        {
            _logger.LogError("No entity for {What} pawn {Ptr}", what, pawn);
            return false;
        }

        entity = found;
        return true;
    }

    /// <summary>
    /// Combat outranks dialogue. The first player found in combat returns at once, while dialogue
    /// is only remembered. With one player in dialogue and another in combat, the result is
    /// PlayerInCombat whatever the query order. Without a local player id, nobody counts as busy.
    /// </summary>
    GroupActionRejectReason FindGroupBusyReason()
    {
        if (RelayClient.PlayerId is not {} localPlayerId)
            return GroupActionRejectReason.None;
        var dialogue = false;
        foreach (var entity in _world.Query<MainCharacterComponent, PlayerActivityComponent>().Entities)
        {
            // Skip the local player's own avatar.
            if (_networkedOwnershipManager.TryGetOwner(entity, out var owner) && owner == localPlayerId)
                continue;

            // An entity with no known owner is still checked, because only a confirmed local owner
            // is skipped.
            var activity = entity.GetComponent<PlayerActivityComponent>();
            if (activity.InCombat)
                return GroupActionRejectReason.PlayerInCombat;
            if (activity.InDialogue)
                dialogue = true;
        }
        return dialogue ? GroupActionRejectReason.PlayerInDialogue : GroupActionRejectReason.None;
    }

    /// <summary>
    /// Without a local player id the answer is false.
    /// </summary>
    bool LocalIsAreaMaster()
    {
        if (RelayClient.PlayerId is not {} localPlayerId)
            return false;

        // Only the first AreaScopeComponent entity the query yields decides: the result is true
        // when its MasterClient is the local player. With no such entity the answer is false.
        foreach (var entity in _world.Query<AreaScopeComponent>().Entities)
            return entity.GetComponent<AreaScopeComponent>().MasterClient == localPlayerId;
        return false;
    }

    /// <summary>
    /// Nothing is sent until the relay client has a local player id. The write order must match the
    /// BowRelease case in OnClientEvent: shooter id, direction, spawn position, draw duration,
    /// swimming flag, action index.
    /// </summary>
    public void SendBowRelease(
        NetworkId shooter,
        Vector3 direction,
        Vector3 spawnPosition,
        float drawDuration,
        bool isSwimming,
        uint actionIndex)
    {
        if (RelayClient.PlayerId is not { } localPlayerId)
            return;

        // The wire code is the contract value plus ClientOffset, narrowed to ushort, so a sum
        // above 65535 would wrap. The receiver subtracts the same offset.
        var message = RelayMessage.ByRelayMode((RelayMessageCode)(ushort)(GameplayRpcContracts.BowRelease + ServerRpcManifest.ClientOffset),
            localPlayerId, 0, DeliveryMethod.ReliableOrdered);
        var writer = message.Writer;
        shooter.Serialize(writer);
        Serializer.SerializeObject(writer, direction);
        Serializer.SerializeObject(writer, spawnPosition);
        writer.Put(drawDuration);
        writer.Put(isSwimming);
        writer.Put(actionIndex);
        RelayClient.SendMessage(message);
    }

    /// <summary>
    /// Runs on the game thread, and sender is not used; the shooter id alone picks the pawn. The
    /// bool goes back to the 1/0 byte the event carries, and the shooter's entity is the event
    /// context.
    /// </summary>
    void OnBowRelease(PlayerId sender, NetworkId shooter, Vector3 direction, Vector3 spawnPosition,
        float drawDuration, bool isSwimming, uint actionIndex)
    {
        if (!TryFindPawn(shooter, "bow shooter", out var pawn, out var entity))
            return;
        var bowRelease = new BowReleaseEvent(pawn, direction, spawnPosition, drawDuration, isSwimming ? (byte)1 : (byte)0, actionIndex);
        _eventManager.InvokeInGameIfApplicable(ref bowRelease, entity);
    }

    /// <summary>
    /// Only the character's network id is written, matching the CharacterDied case in
    /// OnClientEvent.
    /// </summary>
    public void SendCharacterDied(NetworkId character)
    {
        if (RelayClient.PlayerId is not { } localPlayerId)
            return;

        var message = RelayMessage.ByRelayMode((RelayMessageCode)(ushort)(GameplayRpcContracts.CharacterDied + ServerRpcManifest.ClientOffset),
            localPlayerId, 0, DeliveryMethod.ReliableOrdered);
        var writer = message.Writer;
        character.Serialize(writer);
        RelayClient.SendMessage(message);
    }

    /// <summary>
    /// A death for an id with no pawn or entity on this client is logged and ignored.
    /// </summary>
    void OnCharacterDied(PlayerId sender, NetworkId character)
    {
        if (!TryFindPawn(character, "dead character", out var pawn, out var entity))
            return;
        var died = new CharacterDiedEvent(pawn);
        _eventManager.InvokeInGameIfApplicable(ref died, entity);
    }

    /// <summary>
    /// Only the three time values are carried, with no entity id. Receivers decide by area
    /// mastership, not by ownership.
    /// </summary>
    public void SendGroupTimeSkip(float gameHour, float gameDaysPassed, float timeScale)
    {
        if (RelayClient.PlayerId is not { } localPlayerId)
            return;

        // This message passes 1 as the third argument where the other Send methods pass 0. The
        // read order in the GroupTimeSkip case is hour, days, then scale.
        var message = RelayMessage.ByRelayMode((RelayMessageCode)(ushort)(GameplayRpcContracts.GroupTimeSkip + ServerRpcManifest.ClientOffset),
            localPlayerId, 1, DeliveryMethod.ReliableOrdered);
        var writer = message.Writer;
        writer.Put(gameHour);
        writer.Put(gameDaysPassed);
        writer.Put(timeScale);
        RelayClient.SendMessage(message);
    }

    void OnGroupTimeSkip(PlayerId sender, float gameHour, float gameDaysPassed, float timeScale)
    {
        // Only the area master applies the skip.
        if (!LocalIsAreaMaster())
            return;

        // Raises the same result event the requester raised locally, with an empty context because
        // no entity is involved.
        _logger.LogInformation("Applying group time-skip on master: gameHour={GameHour} days={Days}",
            gameHour, gameDaysPassed);
        var skip = new GroupTimeSkipResultEvent(gameHour, gameDaysPassed, timeScale);
        _eventManager.InvokeInGameIfApplicable(ref skip, new EmptyContext());
    }

    /// <summary>
    /// Write order: attacker, struck, power flag, crit multiplier, action index. It must match the
    /// MeleeHit case in OnClientEvent.
    /// </summary>
    public void SendMeleeHit(
        NetworkId attacker,
        NetworkId struck,
        bool isPowerAttack,
        float critDamageMultiplier,
        uint actionIndex)
    {
        if (RelayClient.PlayerId is not { } localPlayerId)
            return;

        var message = RelayMessage.ByRelayMode((RelayMessageCode)(ushort)(GameplayRpcContracts.MeleeHit + ServerRpcManifest.ClientOffset),
            localPlayerId, 0, DeliveryMethod.ReliableOrdered);
        var writer = message.Writer;
        attacker.Serialize(writer);
        struck.Serialize(writer);
        writer.Put(isPowerAttack);
        writer.Put(critDamageMultiplier);
        writer.Put(actionIndex);
        RelayClient.SendMessage(message);
    }

    /// <summary>
    /// Only the attacker needs an entity, which becomes the event context. The struck target only
    /// needs a pawn pointer, so a struck pawn without an entity can still be hit.
    /// </summary>
    void OnMeleeHit(PlayerId sender, NetworkId attacker, NetworkId struck, bool isPowerAttack,
        float critDamageMultiplier, uint actionIndex)
    {
        if (!TryFindPawn(attacker, "melee hit attacker", out var attackerPawn, out var entity))
        {
            return;
        }

        var struckPawn = _networkedEntityState.GetPawnByNetworkId(struck);
        if (struckPawn == nint.Zero)
        {
            _logger.LogError("Melee hit struck pawn not found: {Id}", struck);
            return;
        }

        var meleeHit = new MeleeHitEvent(attackerPawn, struckPawn, isPowerAttack ? (byte)1 : (byte)0, critDamageMultiplier, actionIndex);
        _eventManager.InvokeInGameIfApplicable(ref meleeHit, entity);
    }

    /// <summary>
    /// Write order: caster id, aim direction, spawn position, cast index. It must match the
    /// ProjectileAimUpdate case.
    /// </summary>
    public void SendProjectileAimUpdate(
        NetworkId caster,
        Vector3 aimDirection,
        Vector3 spawnPosition,
        uint castIndex)
    {
        if (RelayClient.PlayerId is not { } localPlayerId)
            return;

        var message = RelayMessage.ByRelayMode((RelayMessageCode)(ushort)(GameplayRpcContracts.ProjectileAimUpdate + ServerRpcManifest.ClientOffset),
            localPlayerId, 0, DeliveryMethod.ReliableOrdered);
        var writer = message.Writer;
        caster.Serialize(writer);
        Serializer.SerializeObject(writer, aimDirection);
        Serializer.SerializeObject(writer, spawnPosition);
        writer.Put(castIndex);
        RelayClient.SendMessage(message);
    }

    /// <summary>
    /// The event constructor takes the spawn position before the aim direction, the reverse of the
    /// wire order, so the argument order here matters.
    /// </summary>
    void OnProjectileAimUpdate(PlayerId sender, NetworkId caster, Vector3 aimDirection,
        Vector3 spawnPosition, uint castIndex)
    {
        if (!TryFindPawn(caster, "projectile aim update caster", out var pawn, out var entity))
            return;
        var aimUpdate = new ProjectileAimUpdateEvent(pawn, spawnPosition, aimDirection, castIndex);
        _eventManager.InvokeInGameIfApplicable(ref aimUpdate, entity);
    }

    void OnServerEvent(ServerEventHeader header, NetDataReader reader)
    {
        _ = ServerRpcManifest.Offset;
    }

    /// <summary>
    /// All five registered codes come to this one method. Subtracting ClientOffset recovers the
    /// contract value; for example, an offset of 1000 and a contract value of 3 give wire code
    /// 1003, which maps back to 3. Codes that match no case are ignored.
    /// </summary>
    void OnClientEvent(CustomRelayEventHeader header, NetDataReader reader)
    {
        var localCode = (RelayMessageCode)(ushort)((int)header.EventCode - ServerRpcManifest.ClientOffset);
        switch (localCode)
        {
            case (RelayMessageCode)GameplayRpcContracts.BowRelease:
            {
                // Every field is read into a local before RunOnGameThread, so the queued handler
                // never reads from the reader.
                var sender = header.Sender;
                var shooter = default(NetworkId);
                shooter.Deserialize(reader);
                var direction = Serializer.DeserializeObject<Vector3>(reader);
                var spawnPosition = Serializer.DeserializeObject<Vector3>(reader);
                var drawDuration = reader.GetFloat();
                var isSwimming = reader.GetBool();
                var actionIndex = reader.GetUInt();
                RunOnGameThread(() => OnBowRelease(sender, shooter, direction, spawnPosition, drawDuration, isSwimming, actionIndex));
                break;
            }
            case (RelayMessageCode)GameplayRpcContracts.CharacterDied:
            {
                var sender = header.Sender;
                var character = default(NetworkId);
                character.Deserialize(reader);
                RunOnGameThread(() => OnCharacterDied(sender, character));
                break;
            }
            case (RelayMessageCode)GameplayRpcContracts.GroupTimeSkip:
            {
                var sender = header.Sender;
                var gameHour = reader.GetFloat();
                var gameDaysPassed = reader.GetFloat();
                var timeScale = reader.GetFloat();
                RunOnGameThread(() => OnGroupTimeSkip(sender, gameHour, gameDaysPassed, timeScale));
                break;
            }
            case (RelayMessageCode)GameplayRpcContracts.MeleeHit:
            {
                var sender = header.Sender;
                var attacker = default(NetworkId);
                attacker.Deserialize(reader);
                var struck = default(NetworkId);
                struck.Deserialize(reader);
                var isPowerAttack = reader.GetBool();
                var critDamageMultiplier = reader.GetFloat();
                var actionIndex = reader.GetUInt();
                RunOnGameThread(() => OnMeleeHit(sender, attacker, struck, isPowerAttack, critDamageMultiplier, actionIndex));
                break;
            }
            case (RelayMessageCode)GameplayRpcContracts.ProjectileAimUpdate:
            {
                var sender = header.Sender;
                var caster = default(NetworkId);
                caster.Deserialize(reader);
                var aimDirection = Serializer.DeserializeObject<Vector3>(reader);
                var spawnPosition = Serializer.DeserializeObject<Vector3>(reader);
                var castIndex = reader.GetUInt();
                RunOnGameThread(() => OnProjectileAimUpdate(sender, caster, aimDirection, spawnPosition, castIndex));
                break;
            }
        }
    }

    /// <summary>
    /// Registers the same dispatcher for each of the five codes. The list must stay in step with
    /// DeInitRpc and with the cases in OnClientEvent.
    /// </summary>
    protected override void InitRpc()
    {
        RelayClient.AddClientRpcMessageHandler((RelayMessageCode)(ushort)(GameplayRpcContracts.BowRelease + ServerRpcManifest.ClientOffset), OnClientEvent);
        RelayClient.AddClientRpcMessageHandler((RelayMessageCode)(ushort)(GameplayRpcContracts.CharacterDied + ServerRpcManifest.ClientOffset), OnClientEvent);
        RelayClient.AddClientRpcMessageHandler((RelayMessageCode)(ushort)(GameplayRpcContracts.GroupTimeSkip + ServerRpcManifest.ClientOffset), OnClientEvent);
        RelayClient.AddClientRpcMessageHandler((RelayMessageCode)(ushort)(GameplayRpcContracts.MeleeHit + ServerRpcManifest.ClientOffset), OnClientEvent);
        RelayClient.AddClientRpcMessageHandler((RelayMessageCode)(ushort)(GameplayRpcContracts.ProjectileAimUpdate + ServerRpcManifest.ClientOffset), OnClientEvent);
    }

    /// <summary>
    /// Removes exactly the handlers added in InitRpc, with the same codes and the same delegate.
    /// </summary>
    protected override void DeInitRpc()
    {
        RelayClient.RemoveClientRpcMessageHandler((RelayMessageCode)(ushort)(GameplayRpcContracts.BowRelease + ServerRpcManifest.ClientOffset), OnClientEvent);
        RelayClient.RemoveClientRpcMessageHandler((RelayMessageCode)(ushort)(GameplayRpcContracts.CharacterDied + ServerRpcManifest.ClientOffset), OnClientEvent);
        RelayClient.RemoveClientRpcMessageHandler((RelayMessageCode)(ushort)(GameplayRpcContracts.GroupTimeSkip + ServerRpcManifest.ClientOffset), OnClientEvent);
        RelayClient.RemoveClientRpcMessageHandler((RelayMessageCode)(ushort)(GameplayRpcContracts.MeleeHit + ServerRpcManifest.ClientOffset), OnClientEvent);
        RelayClient.RemoveClientRpcMessageHandler((RelayMessageCode)(ushort)(GameplayRpcContracts.ProjectileAimUpdate + ServerRpcManifest.ClientOffset), OnClientEvent);
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal static class Registration
    {
        static bool _registered;

        /// <summary>
        /// The ModuleInitializer attribute runs this when the module loads. The flag makes any
        /// repeated call return without declaring the class again as a client-side handler set.
        /// </summary>
        [ModuleInitializer]
        public static void Register()
        {
            if (_registered)
                return;
            _registered = true;
            RpcHandlerRegistry.Declare<GameplayRpcHandlers>(RpcSide.Client);
        }
    }
}
