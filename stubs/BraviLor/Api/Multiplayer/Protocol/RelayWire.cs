// Part of a stand-in for the multiplayer framework the mod is built on and for its relay server, written from the project's callers.
//
// THE RELAY WIRE FORMAT (this file is compiled into both the client and stubs/RelayServer).
// LiteNetLib over UDP on loopback, reliable-ordered unless a message says otherwise, on channel 0 unless a
// client message names channel 1 (each channel keeps its own order). Every value is
// written with NetDataWriter (little-endian; string = its string; blob = int length, then the bytes).
// A packet is one byte RelayOp, then the op's fields:
//   connect request data: string ticket (a GUID), bool noDisconnect.
//   refusal or kick data: byte DisconnectedReason (RejectedByServer 4, AlreadyConnected 5, Kicked 7).
//   E, an entity: ulong netId, uint owner (0 = the server), string archetype, string area ("" = global:
//     every connected client has it), ulong scope (the netId of the cell entity it is in, 0 = none),
//     ushort n, n x (string component type full name, blob value).
//     A value is the component's bytes as they lie in memory (components are unmanaged and sequential,
//     so their bytes are their value); the client maps names to its types and leaves the components
//     not named at their defaults. Archetypes go by name: a shape's full name, or Area, Player, Cell,
//     World for the scopes' archetypes.
// client -> server
//   Schema           ushort n, n x (string component, ushort size, ushort f, f x (string field path,
//                    ushort offset, byte kind, ushort length)); kind = the field's TypeCode, 0 = UTF-8
//                    text of length bytes. Lets the server's console set a field by name.
//   JoinArea         string area                 LeaveArea
//   SetActiveCells   ushort n, n x ulong cell    (answered by ActiveCells)
//   EntityCreated    E, made by the client (global, or of its area when in a scope)   EntityDeleted   ulong netId
//   ComponentChanged ulong netId, string component, blob value (of an entity the client owns)
//   ServerRpc        ushort code, payload (decoded and printed by the server)
//   ClientRpc        ushort code, payload (relayed to the other clients of the sender's area, on its channel)
//   NetworkedEvent   string event type full name, its fields (an entity as its ulong netId, any other
//                    value as a blob of its bytes); accepted and delivered to the other clients of the area
// server -> client
//   Welcome          uint playerId, ulong netId of the player's entity (after the global entities)
//   JoinedArea       string area, ulong netId of the area's entity (after the area's entities)
//   LeftArea
//   PlayerInside     uint player, byte OtherPlayerInsideAreaReason (Joined 0, AlreadyInside 1)
//   PlayerOutside    uint player, byte OtherPlayerOutsideAreaReason (Left 0, Disconnected 1)
//   ActiveCells      ushort n, n x ulong
//   EntityCreated E | EntityDeleted ulong netId | OwnerChanged ulong netId, uint owner | ComponentChanged
//   ServerRpc        ushort code, payload (a server event)
//   ClientRpc        ushort code, uint sender, payload
//   NetworkedEvent   uint raiser, then as sent
// The server makes: the world entity (World, global, owner 0) at start; each player's entity (Player,
// global, PlayerScopeComponent) on connect; an area's entity (Area, AreaScopeComponent, owned by the
// area's master, which is also its MasterClient) on the first join; a player's main character
// (OblivionMP.SDK.Common.Archetypes.MainCharacter, MainCharacterComponent) on each join, deleted on
// leave; a cell's entity (Cell, CellDiscoveryComponent) when a cell is first reported, and an NPC
// (OblivionMP.SDK.Common.Archetypes.Npc, RefIdComponent, BaseIdComponent, TransformComponent, in the
// cell's scope) for each reported cell actor whose ref is not one yet; a ref that is an NPC in another
// area is answered with the server event 19 instead; a summon (OblivionMP.SDK.Common.Archetypes.ServerSummon,
// owned by its requester, RefIdComponent in the runtime range, SummonedByComponent, BaseIdComponent,
// TransformComponent, in its cell's scope) for each SummonRequested, deleted on its SummonEnded. Its network ids are below 2^32; a client's are
// (playerId << 32) | count.
using LiteNetLib.Utils;

namespace BraviLor.Api.Multiplayer.Protocol;

internal enum RelayOp : byte
{
    Schema = 1,
    JoinArea,
    LeaveArea,
    SetActiveCells,
    EntityCreated,
    EntityDeleted,
    ComponentChanged,
    ServerRpc,
    ClientRpc,
    Welcome,
    JoinedArea,
    LeftArea,
    PlayerInside,
    PlayerOutside,
    ActiveCells,
    OwnerChanged,
    NetworkedEvent,
}

/// <summary>An entity as it travels: see E above.</summary>
internal sealed record WireEntity(ulong NetId, uint Owner, string Archetype, string Area)
{
    public ulong Scope { get; set; }

    public List<KeyValuePair<string, byte[]>> Components { get; init; } = [];
}

internal static class RelayWire
{
    public const byte Channels = 2;

    public static NetDataWriter Packet(RelayOp op)
    {
        var writer = new NetDataWriter();
        writer.Put((byte)op);
        return writer;
    }

    public static void PutBlob(this NetDataWriter writer, ReadOnlySpan<byte> value)
    {
        writer.Put(value.Length);
        writer.Put(value);
    }

    public static byte[] GetBlob(this NetDataReader reader)
    {
        var value = new byte[reader.GetInt()];
        reader.GetBytes(value, value.Length);
        return value;
    }

    public static void PutEntity(this NetDataWriter writer, WireEntity entity)
    {
        writer.Put(entity.NetId);
        writer.Put(entity.Owner);
        writer.Put(entity.Archetype);
        writer.Put(entity.Area);
        writer.Put(entity.Scope);
        writer.Put((ushort)entity.Components.Count);
        foreach (var (name, value) in entity.Components)
        {
            writer.Put(name);
            writer.PutBlob(value);
        }
    }

    public static WireEntity GetEntity(this NetDataReader reader)
    {
        var entity = new WireEntity(reader.GetULong(), reader.GetUInt(), reader.GetString(), reader.GetString()) { Scope = reader.GetULong() };
        for (int i = 0, n = reader.GetUShort(); i < n; i++)
            entity.Components.Add(new(reader.GetString(), reader.GetBlob()));
        return entity;
    }
}
