// Part of a stand-in for the game's relay server, written from the project's callers.
using System.Globalization;
using System.Net;
using System.Runtime.InteropServices;
using System.Text.Unicode;
using BraviLor.Api.Multiplayer.Protocol;
using BraviLor.Relay.Common.Oblivion.Rpc;
using BraviLor.Relay.Common.Oblivion.Rpc.Values;
using LiteNetLib;
using LiteNetLib.Utils;

namespace RelayServer;

/// <summary>
/// The relay on loopback (the wire format is in RelayWire.cs). It lets clients in by ticket and
/// numbers them, keeps the areas with their members and master, keeps every entity with the last
/// value of each component, and passes each change to the clients that have the entity. It computes
/// no game rules: it makes only the entities the wire format says it makes, and sets only what the
/// console tells it to. Everything runs on the thread that calls <see cref="Poll"/> and <see cref="Command"/>.
/// </summary>
public sealed class Relay
{
    private const string MainCharacterArchetype = "OblivionMP.SDK.Common.Archetypes.MainCharacter";
    private const string PlayerScope = "BraviLor.Api.Multiplayer.ECS.Components.PlayerScopeComponent";
    private const string AreaScope = "BraviLor.Api.Multiplayer.ECS.Components.AreaScopeComponent";
    private const string MainCharacter = "BraviLor.Relay.Common.Oblivion.ECS.Components.MainCharacterComponent";
    private const string Nickname = "BraviLor.Relay.Common.Oblivion.ECS.Components.NicknameComponent";
    private const string NpcArchetype = "OblivionMP.SDK.Common.Archetypes.Npc";
    private const string Shapes = "OblivionMP.SDK.Common.Archetypes.";
    private const string Components = "BraviLor.Relay.Common.Oblivion.ECS.Components.";
    private const byte RejectedByServer = 4, AlreadyConnected = 5, Kicked = 7;
    private const byte Joined = 0, AlreadyInside = 1, Left = 0, Disconnected = 1;

    private sealed class Client(NetPeer peer, uint id, string ticket)
    {
        public NetPeer Peer { get; } = peer;
        public uint Id { get; } = id;
        public string Ticket { get; } = ticket;
        public Area? Area { get; set; }
        public ulong[] Cells { get; set; } = [];
        public ulong MainCharacter { get; set; }
    }

    private sealed class Area(string name, ulong entity)
    {
        public string Name { get; } = name;
        public ulong Entity { get; } = entity;

        /// <summary>In join order, which is the order the master moves in.</summary>
        public List<Client> Members { get; } = [];
        public uint Master { get; set; }
    }

    private sealed record Field(string Path, ushort Offset, byte Kind, ushort Length);

    private sealed record Layout(string Component, ushort Size, List<Field> Fields);

    private readonly NetManager _net;
    private readonly Action<string> _log;
    private readonly ushort _rpcOffset;
    private readonly Dictionary<NetPeer, string> _accepted = [];
    private readonly Dictionary<NetPeer, Client> _clients = [];
    private readonly Dictionary<ulong, WireEntity> _entities = [];
    private readonly Dictionary<string, Area> _areas = [];
    private readonly Dictionary<string, Layout> _layouts = [];

    /// <summary>The cells' scope entities, by area and cell; the NPCs made for reported cell actors go in their cell's scope.</summary>
    private readonly Dictionary<(string Area, ulong Cell), ulong> _cells = [];

    /// <summary>The summons held for their requesters, by requester and the request id its game gave.</summary>
    private readonly Dictionary<(uint Player, uint Request), ulong> _summons = [];

    /// <summary>The last ref id handed out in the runtime range, for references the server makes up.</summary>
    private uint _runtimeRefId = 0xFF000000;
    private uint _nextPlayer = 1;
    private ulong _nextNetId;

    /// <param name="rpcOffset">The first code of the mod's client-to-server block.</param>
    public Relay(Action<string> log, ushort rpcOffset)
    {
        _log = log;
        _rpcOffset = rpcOffset;
        var listener = new EventBasedNetListener();
        listener.ConnectionRequestEvent += OnConnectionRequest;
        listener.PeerConnectedEvent += OnConnected;
        listener.PeerDisconnectedEvent += OnDisconnected;
        listener.NetworkReceiveEvent += (peer, reader, channel, _) =>
        {
            if (_clients.TryGetValue(peer, out var client))
                Receive(client, reader, channel);
        };
        _net = new NetManager(listener) { IPv6Enabled = false, AutoRecycle = true, ChannelsCount = RelayWire.Channels };
    }

    public int Port => _net.LocalPort;

    /// <summary>Listens on 127.0.0.1 at <paramref name="port"/> (0 picks a free one) and makes the world entity.</summary>
    public void Start(int port)
    {
        _net.Start(IPAddress.Loopback, IPAddress.IPv6Loopback, port);
        _log($"listening on 127.0.0.1:{Port}; world entity {Make("World", 0, "").NetId}");
    }

    public void Poll() => _net.PollEvents();

    public void Stop()
    {
        _net.DisconnectAll([Kicked], 0, 1);
        _net.Stop();
        _log("stopped");
    }

    /// <summary>Runs one console command; false when it is quit.</summary>
    public bool Command(string line)
    {
        var words = line.Split(' ', 4, StringSplitOptions.RemoveEmptyEntries);
        switch (words.FirstOrDefault())
        {
            case "quit":
                return false;
            case "players":
                foreach (var c in _clients.Values)
                    _log($"player {c.Id} ticket {c.Ticket} area {c.Area?.Name ?? "-"}{(c.Area?.Master == c.Id ? " (master)" : "")} cells [{string.Join(", ", c.Cells.Select(x => x.ToString("X16")))}]");
                _log($"{_clients.Count} player(s)");
                break;
            case "entities":
                foreach (var e in _entities.Values)
                    _log($"{e.NetId} {Short(e.Archetype)} owner {e.Owner} {(e.Area == "" ? "global" : "area " + e.Area)}: {string.Join(", ", e.Components.Select(c => Short(c.Key)))}");
                break;
            case "set" when words.Length == 4:
                Set(words[1], words[2], words[3]);
                break;
            case "make" when words.Length == 4 && _areas.ContainsKey(words[2]) && words[3].Split(' ') is [var refHex, .. var cellHex]:
                // The server makes an entity of the load order or its own, e.g. a container or a dropped item, owned by no player;
                // given a cell (hex, as cells print), in that cell's scope, whose entity is made first.
                var scope = cellHex is [var cell] ? CellScope(words[2], Convert.ToUInt64(cell, 16)) : 0;
                var entity = Make(Shapes + words[1], 0, words[2], (Components + "RefIdComponent", BitConverter.GetBytes(Convert.ToUInt32(refHex, 16))));
                entity.Scope = scope;
                SendScope(entity, Created(entity), null);
                _log($"{words[1]} {entity.NetId} made in area {words[2]} for ref {refHex}{(scope == 0 ? "" : $" in cell {cellHex[0]}")}");
                break;
            default:
                _log("commands: set <netId> <Component>.<Field> <value> | make <Archetype> <area> <refHex> [<cellHex>] | players | entities | quit");
                break;
        }
        return true;
    }

    private void OnConnectionRequest(ConnectionRequest request)
    {
        var ticket = request.Data.GetString();
        var noDisconnect = request.Data.GetBool();
        if (!Guid.TryParse(ticket, out _) || _accepted.ContainsValue(ticket) || _clients.Values.Any(c => c.Ticket == ticket))
        {
            var reason = Guid.TryParse(ticket, out _) ? AlreadyConnected : RejectedByServer;
            request.Reject([reason]);
            _log($"refused {request.RemoteEndPoint} with ticket '{ticket}' ({(reason == AlreadyConnected ? "already connected" : "no ticket")})");
            return;
        }

        if (noDisconnect)
            _net.DisconnectTimeout = int.MaxValue;
        _accepted[request.Accept()] = ticket;
        _log($"accepted {request.RemoteEndPoint} with ticket {ticket}{(noDisconnect ? ", never dropped for silence" : "")}");
    }

    /// <summary>Numbers the player, makes its entity, and hands it the global entities before the welcome.</summary>
    private void OnConnected(NetPeer peer)
    {
        _accepted.Remove(peer, out var ticket);
        var client = _clients[peer] = new Client(peer, _nextPlayer++, ticket!);
        // The real server names the player from its account; here the name is made from the id (64 bytes of UTF-8).
        var name = new byte[64];
        System.Text.Encoding.UTF8.GetBytes($"Player {client.Id}", name);
        var player = Make("Player", client.Id, "", (PlayerScope, BitConverter.GetBytes(client.Id)), (Nickname, name));
        SendScope(player, Created(player), client);
        foreach (var entity in _entities.Values.Where(e => e.Area == ""))
            Send(client, Created(entity));
        var welcome = RelayWire.Packet(RelayOp.Welcome);
        welcome.Put(client.Id);
        welcome.Put(player.NetId);
        Send(client, welcome);
        _log($"player {client.Id} connected; player entity {player.NetId}");
    }

    private void OnDisconnected(NetPeer peer, DisconnectInfo info)
    {
        _accepted.Remove(peer);
        if (!_clients.Remove(peer, out var client))
            return;
        Leave(client, Disconnected);
        foreach (var entity in _entities.Values.Where(e => e.Area == "" && e.Owner == client.Id).ToList())
            Delete(entity, null);
        _log($"player {client.Id} disconnected ({info.Reason})");
    }

    private void Receive(Client client, NetPacketReader reader, byte channel)
    {
        switch ((RelayOp)reader.GetByte())
        {
            case RelayOp.Schema:
                var count = reader.GetUShort();
                for (var i = 0; i < count; i++)
                {
                    var layout = new Layout(reader.GetString(), reader.GetUShort(), []);
                    for (int f = 0, n = reader.GetUShort(); f < n; f++)
                        layout.Fields.Add(new Field(reader.GetString(), reader.GetUShort(), reader.GetByte(), reader.GetUShort()));
                    _layouts[layout.Component] = layout;
                }
                _log($"player {client.Id} sent the layout of {count} components");
                break;
            case RelayOp.JoinArea:
                Join(client, reader.GetString());
                break;
            case RelayOp.LeaveArea:
                Leave(client, Left);
                Send(client, RelayWire.Packet(RelayOp.LeftArea));
                break;
            case RelayOp.SetActiveCells:
                client.Cells = new ulong[reader.GetUShort()];
                var cells = RelayWire.Packet(RelayOp.ActiveCells);
                cells.Put((ushort)client.Cells.Length);
                for (var i = 0; i < client.Cells.Length; i++)
                    cells.Put(client.Cells[i] = reader.GetULong());
                Send(client, cells);
                _log($"player {client.Id} active cells [{string.Join(", ", client.Cells.Select(c => c.ToString("X16")))}]");
                break;
            case RelayOp.EntityCreated:
                var made = reader.GetEntity();
                _entities[made.NetId] = made;
                SendScope(made, Created(made), client);
                _log($"player {client.Id} made {Short(made.Archetype)} {made.NetId}");
                break;
            case RelayOp.EntityDeleted:
                if (_entities.TryGetValue(reader.GetULong(), out var gone))
                    Delete(gone, client);
                break;
            case RelayOp.ComponentChanged:
                Change(reader.GetULong(), reader.GetString(), reader.GetBlob(), client);
                break;
            case RelayOp.ServerRpc:
                ServerRpc(client, reader.GetUShort(), reader);
                break;
            case RelayOp.NetworkedEvent:
                var type = reader.GetString();
                var delivered = RelayWire.Packet(RelayOp.NetworkedEvent);
                delivered.Put(client.Id);
                delivered.Put(type);
                delivered.Put(reader.GetRemainingBytesSpan());
                var others = client.Area?.Members.Where(m => m != client).ToList() ?? [];
                others.ForEach(other => Send(other, delivered));
                _log($"player {client.Id} raised {Short(type)}: accepted, delivered to {others.Count} player(s)");
                break;
            case RelayOp.ClientRpc:
                var code = reader.GetUShort();
                var relayed = RelayWire.Packet(RelayOp.ClientRpc);
                relayed.Put(code);
                relayed.Put(client.Id);
                relayed.Put(reader.GetRemainingBytesSpan());
                foreach (var other in client.Area?.Members ?? [])
                {
                    if (other != client)
                        other.Peer.Send(relayed, channel, DeliveryMethod.ReliableOrdered);
                }
                _log($"player {client.Id} -> area: client code {code} relayed");
                break;
        }
    }

    /// <summary>
    /// The first in becomes master. The others learn of the newcomer's main character, then of the
    /// newcomer; the newcomer gets the area's entities, the join, then who is already there.
    /// </summary>
    private void Join(Client client, string name)
    {
        if (client.Area != null)
        {
            Leave(client, Left);
            Send(client, RelayWire.Packet(RelayOp.LeftArea));
        }

        if (!_areas.TryGetValue(name, out var area))
        {
            area = _areas[name] = new Area(name, Make("Area", 0, name, (AreaScope, BitConverter.GetBytes(0u))).NetId);
            _log($"area {name} made; area entity {area.Entity}");
        }

        if (area.Members.Count == 0)
            SetMaster(area, client.Id);
        var character = Make(MainCharacterArchetype, client.Id, name, (MainCharacter, BitConverter.GetBytes(client.Id)));
        // In the area's scope, where the clients look for the area's players.
        character.Scope = area.Entity;
        client.MainCharacter = character.NetId;
        foreach (var other in area.Members)
        {
            Send(other, Created(character));
            Send(other, Player(RelayOp.PlayerInside, client.Id, Joined));
        }

        area.Members.Add(client);
        client.Area = area;
        // In the order made, so a cell's entity arrives before the NPCs in its scope.
        foreach (var entity in _entities.Values.Where(e => e.Area == name).OrderBy(e => e.NetId))
            Send(client, Created(entity));
        var joined = RelayWire.Packet(RelayOp.JoinedArea);
        joined.Put(name);
        joined.Put(area.Entity);
        Send(client, joined);
        foreach (var other in area.Members.Where(m => m != client))
            Send(client, Player(RelayOp.PlayerInside, other.Id, AlreadyInside));
        _log($"player {client.Id} joined area {name} (master {area.Master}); main character {character.NetId}");
    }

    /// <summary>The player's main character goes with it; a leaving master hands over to the next in.</summary>
    private void Leave(Client client, byte reason)
    {
        if (client.Area is not { } area)
            return;
        area.Members.Remove(client);
        client.Area = null;
        client.Cells = [];
        if (_entities.TryGetValue(client.MainCharacter, out var character))
            Delete(character, null);
        foreach (var other in area.Members)
            Send(other, Player(RelayOp.PlayerOutside, client.Id, reason));
        _log($"player {client.Id} left area {area.Name}");
        if (area.Master == client.Id)
            SetMaster(area, area.Members.FirstOrDefault()?.Id ?? 0);
    }

    /// <summary>The master owns the area's entity and its NPCs, which its game simulates, and is its scope's MasterClient.</summary>
    private void SetMaster(Area area, uint player)
    {
        area.Master = player;
        Put(_entities[area.Entity], AreaScope, BitConverter.GetBytes(player));
        foreach (var entity in _entities.Values.Where(e => e.NetId == area.Entity || (e.Area == area.Name && e.Archetype == NpcArchetype)).ToList())
        {
            _entities[entity.NetId] = entity with { Owner = player };
            var owner = RelayWire.Packet(RelayOp.OwnerChanged);
            owner.Put(entity.NetId);
            owner.Put(player);
            foreach (var member in area.Members)
                Send(member, owner);
        }
        _log($"area {area.Name}: master is player {player}");
    }

    private void Change(ulong netId, string component, byte[] value, Client? from)
    {
        if (!_entities.TryGetValue(netId, out var entity))
            return;
        Put(entity, component, value);
        var changed = RelayWire.Packet(RelayOp.ComponentChanged);
        changed.Put(netId);
        changed.Put(component);
        changed.PutBlob(value);
        SendScope(entity, changed, from);
        _log($"{Short(component)} of {netId} set by {(from is null ? "the server" : $"player {from.Id}")}");
    }

    private void Delete(WireEntity entity, Client? from)
    {
        _entities.Remove(entity.NetId);
        var deleted = RelayWire.Packet(RelayOp.EntityDeleted);
        deleted.Put(entity.NetId);
        SendScope(entity, deleted, from);
        _log($"{Short(entity.Archetype)} {entity.NetId} deleted{(from is null ? "" : $" by player {from.Id}")}");
    }

    /// <summary>Decodes by the mod's contract index (code - offset) with the payloads' own readers, and prints.</summary>
    private void ServerRpc(Client client, ushort code, NetDataReader r)
    {
        var index = code - _rpcOffset;
        var payload = r.GetRemainingBytes();
        r = new NetDataReader(payload);
        var text = index switch
        {
            13 => $"DiscoveredCellActors {Cell(r)}: {string.Join("; ", DiscoveredCellActorsData.Deserialize(r).Actors.Select(a => $"ref {a.RefId:X8} base {a.BaseId:X8} at {a.Position} rot {a.Rotation}"))}",
            14 => $"DiscoveredCellSpawners {Cell(r)}: {string.Join("; ", DiscoveredCellSpawnersData.Deserialize(r).Spawners.Select(s => $"ref {s.RefId:X8} list {s.LeveledListId:X8} at {s.Position} rot {s.Rotation}"))}",
            15 => $"DiscoveredLeveledLists: {Lists(DiscoveredLeveledListsData.Deserialize(r))}",
            16 => $"DiscoveredUnmappedActor {Cell(r)} ref {r.GetUInt():X8}",
            17 => $"MarkCellDiscovered {Cell(r)}",
            18 => $"NpcFollowedThroughDoor ref {r.GetUInt():X8}",
            20 => $"NpcLeftThroughDoor ref {r.GetUInt():X8} to {Cell(r)}",
            21 => $"NpcStayedBehind ref {r.GetUInt():X8}",
            22 => "RotateCellMasters",
            23 => $"SummonEnded request {r.GetUInt()}",
            24 => $"SummonRequested {Cell(r)} master player {r.GetUInt()} ref {r.GetUInt():X8}: {Summon(SummonRequestData.Deserialize(r))}",
            _ => $"code {code}, {r.AvailableBytes} bytes",
        };
        _log($"player {client.Id} -> server: {text}");
        if (index is 13 or 17)
            Discovered(client, index, new NetDataReader(payload));
        if (index == 22 && client.Area is { } area)
            SetMaster(area, area.Members[(area.Members.FindIndex(m => m.Id == area.Master) + 1) % area.Members.Count].Id);
        if (index == 24)
            Summoned(client, new NetDataReader(payload));
        if (index == 23 && _summons.Remove((client.Id, new NetDataReader(payload).GetUInt()), out var summon) && _entities.TryGetValue(summon, out var ended))
            Delete(ended, null);
    }

    /// <summary>
    /// The server holds a requested summon as a ServerSummon in the cell's scope, owned by the requester,
    /// whose game follows it as its own summon. Its ref id is one the server makes up, in the runtime
    /// range, which names nothing in any game: every game links it to an actor of its own.
    /// </summary>
    private void Summoned(Client client, NetDataReader r)
    {
        var (area, cell) = (r.GetString(), r.GetULong());
        var summonedBy = new byte[12];
        r.GetBytes(summonedBy, 8);
        var data = SummonRequestData.Deserialize(r);
        BitConverter.TryWriteBytes(summonedBy.AsSpan(8), data.RequestId);
        var transform = new byte[24];
        MemoryMarshal.Write(transform, data.Position);
        BitConverter.TryWriteBytes(transform.AsSpan(12), data.Rotation);
        var baseId = new byte[16];
        BitConverter.GetBytes(data.BaseId).CopyTo(baseId, 8);
        var summon = Make(Shapes + "ServerSummon", client.Id, area, (Components + "RefIdComponent", BitConverter.GetBytes(++_runtimeRefId)),
            (Components + "SummonedByComponent", summonedBy), (Components + "BaseIdComponent", baseId), (Components + "TransformComponent", transform));
        summon.Scope = CellScope(area, cell);
        _summons[(client.Id, data.RequestId)] = summon.NetId;
        SendScope(summon, Created(summon), null);
        _log($"ServerSummon {summon.NetId} made for request {data.RequestId} of player {client.Id}, ref {_runtimeRefId:X8}");
    }

    /// <summary>The scope entity of a cell of an area, made when the cell is first reported.</summary>
    private ulong CellScope(string area, ulong cell)
    {
        if (!_cells.TryGetValue((area, cell), out var scope))
        {
            var made = Make("Cell", 0, area, (Components + "CellDiscoveryComponent", [0]));
            SendScope(made, Created(made), null);
            _cells[(area, cell)] = scope = made.NetId;
        }
        return scope;
    }

    /// <summary>
    /// A cell's reported actors become NPC entities in the cell's scope, unless the area holds the
    /// ref already, as an NPC or an entity the server made; a ref that is an NPC in another area is
    /// answered with the server event 19 (an NPC found in another area). A cell marked discovered
    /// says so in its scope entity.
    /// </summary>
    private void Discovered(Client client, int index, NetDataReader r)
    {
        var (area, cell) = (r.GetString(), r.GetULong());
        var scope = CellScope(area, cell);
        if (index == 17)
        {
            Change(scope, Components + "CellDiscoveryComponent", [1], null);
            return;
        }

        foreach (var actor in DiscoveredCellActorsData.Deserialize(r).Actors)
        {
            var refId = BitConverter.GetBytes(actor.RefId);
            var holders = _entities.Values.Where(e => e.Components.Any(c => c.Key == Components + "RefIdComponent" && c.Value.SequenceEqual(refId))).ToList();
            if (holders.Any(e => e.Area == area))
                continue;
            var npc = holders.FirstOrDefault(e => e.Archetype == NpcArchetype);
            if (npc != null)
            {
                var found = RelayWire.Packet(RelayOp.ServerRpc);
                found.Put((ushort)(_rpcOffset + 19));
                found.Put(actor.RefId);
                Send(client, found);
                _log($"server -> player {client.Id}: NpcFoundInAnotherArea ref {actor.RefId:X8} (in area {npc.Area})");
                continue;
            }

            var transform = new byte[24];
            MemoryMarshal.Write(transform, actor.Position);
            BitConverter.TryWriteBytes(transform.AsSpan(12), actor.Rotation);
            var baseId = new byte[16];
            BitConverter.GetBytes(actor.BaseId).CopyTo(baseId, 8);
            npc = Make(NpcArchetype, _areas.GetValueOrDefault(area)?.Master ?? 0, area, (Components + "RefIdComponent", refId), (Components + "BaseIdComponent", baseId), (Components + "TransformComponent", transform));
            npc.Scope = scope;
            SendScope(npc, Created(npc), null);
            _log($"NPC {npc.NetId} made for ref {actor.RefId:X8} in cell {cell:X16} of area {area}");
        }
    }

    /// <summary>Sets one field of a component from the clients' layout and sends the whole new value.</summary>
    private void Set(string netIdText, string target, string value)
    {
        var dot = target.IndexOf('.');
        var layout = dot > 0 ? _layouts.Values.FirstOrDefault(l => Short(l.Component) == target[..dot]) : null;
        var field = layout?.Fields.FirstOrDefault(f => f.Path == target[(dot + 1)..]);
        if (!ulong.TryParse(netIdText, out var netId) || !_entities.TryGetValue(netId, out var entity) || layout is null || field is null)
        {
            _log($"set: no entity {netIdText}, or no field {target} in the layouts the clients sent");
            return;
        }

        var bytes = (entity.Components.FirstOrDefault(c => c.Key == layout.Component).Value ?? new byte[layout.Size]).ToArray();
        if (!TryWrite(bytes.AsSpan(field.Offset, field.Length), field.Kind, value))
        {
            _log($"set: '{value}' is not a value for {target}");
            return;
        }
        Change(netId, layout.Component, bytes, null);
    }

    private static bool TryWrite(Span<byte> to, byte kind, string text) => (TypeCode)kind switch
    {
        TypeCode.Empty => Text(to, text),
        TypeCode.Boolean => Write<bool>(to, text),
        TypeCode.Char => Write<char>(to, text),
        TypeCode.SByte => Write<sbyte>(to, text),
        TypeCode.Byte => Write<byte>(to, text),
        TypeCode.Int16 => Write<short>(to, text),
        TypeCode.UInt16 => Write<ushort>(to, text),
        TypeCode.Int32 => Write<int>(to, text),
        TypeCode.UInt32 => Write<uint>(to, text),
        TypeCode.Int64 => Write<long>(to, text),
        TypeCode.UInt64 => Write<ulong>(to, text),
        TypeCode.Single => Write<float>(to, text),
        TypeCode.Double => Write<double>(to, text),
        _ => false,
    };

    private static bool Write<T>(Span<byte> to, string text) where T : unmanaged, ISpanParsable<T>
    {
        if (!T.TryParse(text, CultureInfo.InvariantCulture, out var value))
            return false;
        MemoryMarshal.Write(to, in value);
        return true;
    }

    /// <summary>NUL-terminated UTF-8, cut to fit.</summary>
    private static bool Text(Span<byte> to, string text)
    {
        to.Clear();
        Utf8.FromUtf16(text, to[..^1], out _, out _);
        return true;
    }

    private void SendScope(WireEntity entity, NetDataWriter packet, Client? except)
    {
        IEnumerable<Client> to = entity.Area == "" ? _clients.Values : _areas.TryGetValue(entity.Area, out var area) ? area.Members : [];
        foreach (var client in to)
        {
            if (client != except)
                Send(client, packet);
        }
    }

    private static void Send(Client client, NetDataWriter packet) => client.Peer.Send(packet, DeliveryMethod.ReliableOrdered);

    private WireEntity Make(string archetype, uint owner, string area, params (string Name, byte[] Value)[] components)
    {
        var entity = new WireEntity(++_nextNetId, owner, archetype, area)
        {
            Components = [.. components.Select(c => KeyValuePair.Create(c.Name, c.Value))],
        };
        return _entities[entity.NetId] = entity;
    }

    private static void Put(WireEntity entity, string component, byte[] value)
    {
        var i = entity.Components.FindIndex(c => c.Key == component);
        if (i < 0)
            entity.Components.Add(new(component, value));
        else
            entity.Components[i] = new(component, value);
    }

    private static NetDataWriter Created(WireEntity entity)
    {
        var packet = RelayWire.Packet(RelayOp.EntityCreated);
        packet.PutEntity(entity);
        return packet;
    }

    private static NetDataWriter Player(RelayOp op, uint player, byte reason)
    {
        var packet = RelayWire.Packet(op);
        packet.Put(player);
        packet.Put(reason);
        return packet;
    }

    private static string Short(string name) => name[(name.LastIndexOf('.') + 1)..];

    private static string Cell(NetDataReader r) => $"cell {r.GetString()}/{r.GetULong():X16}";

    private static string Lists(DiscoveredLeveledListsData d) => string.Join("; ", d.Lists.Select(l =>
        $"list {l.FormId:X8} none {l.ChanceNone}% flags {l.Flags} [{string.Join(", ", d.Entries.Skip(l.EntryStart).Take(l.EntryCount).Select(e => $"L{e.Level} {e.FormId:X8} x{e.Count}"))}]"));

    private static string Summon(SummonRequestData s)
        => $"request {s.RequestId} base {s.BaseId:X8} effect {s.EffectId:X8} for {s.Duration}s at {s.Position} rot {s.Rotation}";
}
