// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using BraviLor.Api.ECS.Managers;
using BraviLor.Api.ECS.Worlds;
using BraviLor.Api.Idents;
using BraviLor.Api.Multiplayer.Common;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Api.Multiplayer.ECS.Managers;
using BraviLor.Api.Multiplayer.ECS.Registry;
using BraviLor.Api.Multiplayer.ECS.Systems;
using BraviLor.Api.Multiplayer.ECS.Values;
using BraviLor.Api.Multiplayer.Protocol;
using BraviLor.SDK.Archetypes;
using Friflo.Engine.ECS;
using LiteNetLib.Utils;
using Microsoft.Extensions.Logging;

namespace BraviLor.SDK.Client.Relay.State;

/// <summary>
/// Keeps this client's world in step with the relay (the wire format is in RelayWire.cs). What the
/// relay reports goes into <see cref="ClientState"/> through its Set methods and into the world's
/// networked entities. Each frame the networked components of the entities this client owns are
/// compared with their value last sent or received, and those that differ or are marked
/// (<see cref="NetworkedComponentMarks"/>) are sent; so are the
/// entities this client made itself (<see cref="ClientNetworkedEntityState.CreateGlobalEntity"/>)
/// and their deletion.
/// </summary>
internal sealed class ClientReplication
{
    private sealed class Replica(Entity entity, bool inArea, PlayerId owner)
    {
        public Entity Entity { get; } = entity;

        /// <summary>Area entities go when the area is left; global ones stay for the session.</summary>
        public bool InArea { get; } = inArea;

        public PlayerId Owner { get; set; } = owner;

        /// <summary>Each networked component's value as last sent or received, by name.</summary>
        public Dictionary<string, byte[]> Values { get; } = [];
    }

    private sealed class Collector(List<ComponentCodec> codecs) : INetworkedComponentRegistryCallback
    {
        public void AcceptComponent<T>(INetworkedComponentRegistry registry, T defaultValue = default)
            where T : struct, INetworkedComponent => codecs.Add(new ComponentCodec<T>());

        /// <summary>A server mod's component has no type on this client, so it can be neither read nor written.</summary>
        public void AcceptModComponent(INetworkedComponentRegistry registry, ModComponentInfo info, string typeFullName)
        {
        }
    }

    private readonly Store _world;
    private readonly ClientState _state;
    private readonly INetworkedEntityManager _entities;
    private readonly EntityDeleteManager _deletes;
    private readonly ReceiveSystem _receive;
    private readonly ILogger _logger;
    private readonly List<ComponentCodec> _networked = [];
    private readonly Dictionary<string, ComponentCodec> _byName;
    private readonly Dictionary<NetworkId, Replica> _known = [];
    private readonly List<(Entity Entity, NetworkId NetId, ArchetypeId Archetype)> _owned = [];
    private readonly HashSet<NetworkId> _seen = [];
    private NetDataWriter? _schema;

    public ClientReplication(Store world, ClientState state, INetworkedComponentRegistry components,
        INetworkedEntityManager entities, EntityDeleteManager deletes, ReceiveSystem receive, ILogger logger)
    {
        _world = world;
        _state = state;
        _entities = entities;
        _deletes = deletes;
        _receive = receive;
        _logger = logger;
        components.Accept(new Collector(_networked));
        // The scopes' markers travel only with the entities the server makes.
        _byName = _networked.Concat([new ComponentCodec<AreaScopeComponent>(), new ComponentCodec<PlayerScopeComponent>()])
            .ToDictionary(codec => codec.Name);
    }

    /// <summary>Where changes are sent; null while no connection is attached.</summary>
    public RelayClient? Client { get; set; }

    public PlayerId? PlayerId => _state.LocalPlayerId;

    public void Receive(RelayOp op, NetDataReader reader)
    {
        switch (op)
        {
            case RelayOp.Welcome:
                var player = new PlayerId(reader.GetUInt());
                var playerEntity = Find(reader.GetULong());
                _logger.LogInformation("Relay: connected as player {Player}", player.RawValue);
                Client?.Send(_schema ??= Schema());
                _state.SetConnected(player, playerEntity);
                break;
            case RelayOp.JoinedArea:
                var area = new AreaId(reader.GetString());
                _logger.LogInformation("Relay: joined area {Area}", area);
                _state.SetJoinedArea(area, Find(reader.GetULong()));
                break;
            case RelayOp.LeftArea:
                _state.SetLeftArea();
                Forget(replica => replica.InArea);
                break;
            case RelayOp.PlayerInside:
                _state.SetOtherPlayerInsideArea(new PlayerId(reader.GetUInt()), (OtherPlayerInsideAreaReason)reader.GetByte());
                break;
            case RelayOp.PlayerOutside:
                _state.SetOtherPlayerOutsideArea(new PlayerId(reader.GetUInt()), (OtherPlayerOutsideAreaReason)reader.GetByte());
                break;
            case RelayOp.ActiveCells:
                var cells = new CellId[reader.GetUShort()];
                for (var i = 0; i < cells.Length; i++)
                    cells[i] = new CellId(reader.GetULong());
                _state.SetActiveCells(cells);
                break;
            case RelayOp.EntityCreated:
                Create(reader.GetEntity());
                break;
            case RelayOp.EntityDeleted:
                if (_known.Remove(new NetworkId(reader.GetULong()), out var gone))
                    _deletes.Delete(gone.Entity);
                break;
            case RelayOp.OwnerChanged:
                if (_known.TryGetValue(new NetworkId(reader.GetULong()), out var owned) && !owned.Entity.IsNull)
                {
                    owned.Owner = new PlayerId(reader.GetUInt());
                    owned.Entity.GetMeta().Owner = owned.Owner;
                    _receive.RaiseOwnershipChanged(owned.Entity);
                }
                break;
            case RelayOp.ComponentChanged:
                var netId = new NetworkId(reader.GetULong());
                var name = reader.GetString();
                if (_known.TryGetValue(netId, out var replica) && !replica.Entity.IsNull && _byName.TryGetValue(name, out var codec))
                    codec.Set(replica.Entity, replica.Values[name] = reader.GetBlob());
                break;
        }
    }

    /// <summary>The relay ended the session: the state hears it while the player's entity still exists, then the session's entities go.</summary>
    public void Disconnected(DisconnectedReason reason)
    {
        _state.SetDisconnected(reason);
        ForgetAll();
    }

    /// <summary>Deletes the session's replicated entities, so none is left stale for the next session.</summary>
    public void ForgetAll() => Forget(_ => true);

    /// <summary>Sends what changed on this client's own entities since they were last sent or received.</summary>
    public void SendChanges()
    {
        if (Client is not { IsConnected: true } client || _state.LocalPlayerId is not { } local)
            return;

        _owned.Clear();
        _seen.Clear();
        _world.Query<MetadataComponent>().ForEachEntity((ref MetadataComponent meta, Entity entity) =>
        {
            if (meta.NetId == default)
                return;
            _seen.Add(meta.NetId);
            if (meta.Owner == local)
                _owned.Add((entity, meta.NetId, meta.Archetype));
        });

        foreach (var (netId, replica) in _known.Where(known => !_seen.Contains(known.Key)).ToList())
        {
            _known.Remove(netId);
            if (replica.Owner == local)
                client.Send(Packet(RelayOp.EntityDeleted, netId));
        }

        foreach (var (entity, netId, archetype) in _owned)
        {
            if (!_known.TryGetValue(netId, out var replica))
            {
                // One in a scope (the area's, or a cell's) is an entity of the area this client is in.
                var scoped = entity.TryGetComponent<InScopeComponent>(out var inScope);
                replica = _known[netId] = new Replica(entity, scoped, local);
                var made = new WireEntity(netId.RawValue, local.RawValue, ShapeArchetypes.NameOf(archetype) ?? "",
                    scoped ? _state.CurrentAreaId?.ToString() ?? "" : "") { Scope = scoped ? inScope.ScopeEntity.GetMeta().NetId.RawValue : 0 };
                foreach (var codec in _networked)
                {
                    if (codec.TryGet(entity, out var bytes))
                        made.Components.Add(new(codec.Name, replica.Values[codec.Name] = bytes.ToArray()));
                }
                var packet = RelayWire.Packet(RelayOp.EntityCreated);
                packet.PutEntity(made);
                client.Send(packet);
                continue;
            }

            foreach (var codec in _networked)
            {
                if (!codec.TryGet(entity, out var bytes) || (!NetworkedComponentMarks.TakeMark(entity, codec.Type) &&
                        replica.Values.TryGetValue(codec.Name, out var last) && bytes.SequenceEqual(last)))
                    continue;
                replica.Values[codec.Name] = bytes.ToArray();
                var packet = Packet(RelayOp.ComponentChanged, netId);
                packet.Put(codec.Name);
                packet.PutBlob(bytes);
                client.Send(packet);
            }
        }
    }

    /// <summary>What the message leaves out gets the archetype's defaults; an entity the world already has is updated in place.</summary>
    private void Create(WireEntity wire)
    {
        var netId = new NetworkId(wire.NetId);
        var archetype = ShapeArchetypes.TryGet(wire.Archetype, out var id) ? id : default;
        var entity = _entities.TryGetEntityByNetworkId(netId, out var existing)
            ? existing.Value
            : ClientNetworkedEntityState.CreateWithDefaults(_world, archetype);
        var owner = new PlayerId(wire.Owner);
        entity.Set(new MetadataComponent { NetId = netId, Owner = owner, Archetype = archetype });
        if (wire.Scope != 0)
            entity.Set(new InScopeComponent { ScopeEntity = Find(wire.Scope) });
        var replica = _known[netId] = new Replica(entity, wire.Area != "", owner);
        foreach (var (name, value) in wire.Components)
        {
            if (_byName.TryGetValue(name, out var codec))
                codec.Set(entity, replica.Values[name] = value);
            else
                _logger.LogDebug("Relay: no component type named {Name} on this client", name);
        }

        // The archetype's defaults are what every client has, so only a change from them is news.
        foreach (var codec in _networked)
        {
            if (!replica.Values.ContainsKey(codec.Name) && codec.TryGet(entity, out var bytes))
                replica.Values[codec.Name] = bytes.ToArray();
        }
        _logger.LogDebug("Relay: {Archetype} {NetId} owned by {Owner}", wire.Archetype, wire.NetId, wire.Owner);
    }

    private void Forget(Func<Replica, bool> which)
    {
        foreach (var (netId, replica) in _known.Where(known => which(known.Value)).ToList())
        {
            _known.Remove(netId);
            _deletes.Delete(replica.Entity);
        }
    }

    private Entity Find(ulong netId) => _known.TryGetValue(new NetworkId(netId), out var replica) ? replica.Entity : default;

    private NetDataWriter Schema()
    {
        var packet = RelayWire.Packet(RelayOp.Schema);
        packet.Put((ushort)_networked.Count);
        foreach (var codec in _networked)
        {
            var fields = codec.Fields();
            packet.Put(codec.Name);
            packet.Put((ushort)codec.Size);
            packet.Put((ushort)fields.Count);
            foreach (var (path, offset, kind, length) in fields)
            {
                packet.Put(path);
                packet.Put((ushort)offset);
                packet.Put(kind);
                packet.Put((ushort)length);
            }
        }
        return packet;
    }

    private static NetDataWriter Packet(RelayOp op, NetworkId netId)
    {
        var packet = RelayWire.Packet(op);
        packet.Put(netId.RawValue);
        return packet;
    }
}
