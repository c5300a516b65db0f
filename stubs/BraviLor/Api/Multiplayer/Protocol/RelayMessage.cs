// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using BraviLor.Api.Multiplayer.Protocol.Enums;
using BraviLor.Api.Multiplayer.RPC;
using LiteNetLib;
using LiteNetLib.Utils;

namespace BraviLor.Api.Multiplayer.Protocol;

/// <summary>A message to the relay: its code, where it goes, how it is delivered, and its payload, written into <see cref="Writer"/>.</summary>
public sealed class RelayMessage
{
    private RelayMessage(RelayMessageCode code, MessageRouting routing, DeliveryMethod deliveryMethod)
    {
        Code = code;
        Routing = routing;
        DeliveryMethod = deliveryMethod;
    }

    public RelayMessageCode Code { get; }

    public MessageRouting Routing { get; }

    public DeliveryMethod DeliveryMethod { get; }

    public NetDataWriter Writer { get; } = new();

    /// <summary>A message for the server itself.</summary>
    public static RelayMessage ToServer(RelayMessageCode code, DeliveryMethod deliveryMethod)
        => new(code, MessageRouting.Server, deliveryMethod);
}

/// <summary>What precedes the payload of an event the server sends.</summary>
public readonly record struct ServerEventHeader(RelayMessageCode EventCode);
