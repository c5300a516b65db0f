// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using BraviLor.Api.Idents;
using BraviLor.Api.Multiplayer.Protocol.Enums;
using BraviLor.Api.Multiplayer.RPC;
using LiteNetLib;
using LiteNetLib.Utils;

namespace BraviLor.Api.Multiplayer.Protocol;

/// <summary>A message to the relay: its code, where it goes, how it is delivered, and its payload, written into <see cref="Writer"/>.</summary>
public sealed class RelayMessage
{
    private RelayMessage(RelayMessageCode code, MessageRouting routing, DeliveryMethod deliveryMethod, byte channel = 0)
    {
        Code = code;
        Routing = routing;
        DeliveryMethod = deliveryMethod;
        Channel = channel;
    }

    public RelayMessageCode Code { get; }

    public MessageRouting Routing { get; }

    public DeliveryMethod DeliveryMethod { get; }

    /// <summary>The connection's channel it goes on: messages are ordered within one channel only.</summary>
    public byte Channel { get; }

    public NetDataWriter Writer { get; } = new();

    /// <summary>A message for the server itself.</summary>
    public static RelayMessage ToServer(RelayMessageCode code, DeliveryMethod deliveryMethod)
        => new(code, MessageRouting.Server, deliveryMethod);

    /// <summary>
    /// A message the relay passes to the other clients of the sender's area. The relay knows the
    /// sender by its connection and names it to them, so <paramref name="sender"/> is not sent.
    /// </summary>
    public static RelayMessage ByRelayMode(RelayMessageCode code, PlayerId sender, byte channel, DeliveryMethod deliveryMethod)
        => new(code, MessageRouting.Client, deliveryMethod, channel);
}

/// <summary>What precedes the payload of an event the server sends.</summary>
public readonly record struct ServerEventHeader(RelayMessageCode EventCode);

/// <summary>What precedes the payload of a message another client sent through the relay.</summary>
public readonly record struct CustomRelayEventHeader(RelayMessageCode EventCode, PlayerId Sender);
