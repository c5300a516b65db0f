// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Api.Multiplayer.ECS.Managers;
using BraviLor.Api.Multiplayer.Protocol;
using BraviLor.Api.Multiplayer.RPC;
using BraviLor.SDK.Client.Relay;
using BraviLor.SDK.Entities;
using DryIoc;
using LiteNetLib.Utils;
using Microsoft.Extensions.Logging;

namespace BraviLor.SDK.Events;

/// <summary>
/// The stages a networked event passes through on each client, in this order. An accepted event
/// runs BeforeApply to Final, then Finished; a cancelled one runs Rejected, AfterCancel and
/// Cooldown, then Finished. The relay stand-in cancels nothing, so only the first path is taken.
/// </summary>
public enum Stage
{
    BeforeApply,
    Main,
    Network,
    Replay,
    AfterApply,
    Post,
    Final,
    Rejected,
    AfterCancel,
    Cooldown,
    Finished,
}

/// <summary>Names the stage a bridge method handles; the generated dispatcher calls it there.</summary>
[AttributeUsage(AttributeTargets.Method)]
public sealed class EventHandlerAttribute(Stage stage) : Attribute
{
    public Stage Stage { get; } = stage;

    /// <summary>The client that raised the event already applied it; it skips this handler.</summary>
    public bool SkipOnRaisingClient { get; init; }
}

/// <summary>What a handler knows of the event's run on this client.</summary>
public readonly record struct EventContext(bool IsRaisingClient, object? CancellationReason, string? CancelledBy);

/// <summary>One mod's handlers of one event type; <see cref="After"/> names the mods whose handlers run first.</summary>
public interface INetworkedEventHandlers<T> where T : struct
{
    string Mod { get; }

    IReadOnlyList<string> After { get; }

    void Run(Stage stage, ref T networkEvent, EventContext context);
}

public interface INetworkedEventRegistry
{
    void AddHandlers<THandlers, TEvent>(RpcSide side) where THandlers : class, INetworkedEventHandlers<TEvent> where TEvent : struct;
}

public interface INetworkedEvents
{
    RaisedEvent Raise<T>(T networkEvent) where T : struct;
}

/// <summary>An event just raised on this client.</summary>
public readonly struct RaisedEvent
{
    /// <summary>The raising client applies its guess of the outcome now, before the others hear of the event.</summary>
    public void Predicting(Action predict) => predict();
}

/// <summary>
/// Raises events and runs their handlers. The raising client runs the stages at once, then the event
/// goes to the relay (op NetworkedEvent: type name, fields), which delivers it to the other clients
/// of the area; each runs the stages as it arrives, in the frame. A field that is an entity travels
/// as its network id, a string as its text, a list as its count and items, everything else as its bytes.
/// </summary>
public sealed class NetworkedEvents : INetworkedEvents, INetworkedEventRegistry
{
    private static readonly Stage[] Accepted = [Stage.BeforeApply, Stage.Main, Stage.Network, Stage.Replay, Stage.AfterApply, Stage.Post, Stage.Final, Stage.Finished];
    private static readonly MethodInfo PutRawMethod = typeof(NetworkedEvents).GetMethod(nameof(PutRaw), BindingFlags.NonPublic | BindingFlags.Static)!;
    private static readonly MethodInfo GetRawMethod = typeof(NetworkedEvents).GetMethod(nameof(GetRaw), BindingFlags.NonPublic | BindingFlags.Static)!;

    private readonly IResolver _resolver;
    private readonly HotSwappableRelayClient _relay;
    private readonly INetworkedEntityManager _entities;
    private readonly ILogger _logger;
    private readonly Dictionary<Type, List<Type>> _declared = [];
    private readonly Dictionary<Type, object> _handlers = [];
    private readonly Dictionary<string, Func<NetDataReader, uint, string>> _receivers = [];

    public NetworkedEvents(IResolver resolver, HotSwappableRelayClient relay, INetworkedEntityManager entities, ILogger<NetworkedEvents> logger)
    {
        _resolver = resolver;
        _relay = relay;
        _entities = entities;
        _logger = logger;
        relay.EventReceived += Receive;
    }

    public void AddHandlers<THandlers, TEvent>(RpcSide side) where THandlers : class, INetworkedEventHandlers<TEvent> where TEvent : struct
    {
        if (!_declared.TryGetValue(typeof(TEvent), out var types))
        {
            _declared[typeof(TEvent)] = types = [];
            _receivers[typeof(TEvent).FullName!] = Deliver<TEvent>;
        }
        types.Add(typeof(THandlers));
        _handlers.Remove(typeof(TEvent));
    }

    public RaisedEvent Raise<T>(T networkEvent) where T : struct
    {
        var count = Run(ref networkEvent, raising: true);
        var packet = RelayWire.Packet(RelayOp.NetworkedEvent);
        packet.Put(typeof(T).FullName);
        Put(packet, networkEvent, typeof(T));
        _relay.SendEvent(packet);
        _logger.LogInformation("Raised networked {Event}: {Count} handler(s) ran", typeof(T).Name, count);
        return default;
    }

    private void Receive(NetDataReader reader)
    {
        var player = reader.GetUInt();
        var type = reader.GetString();
        if (_receivers.TryGetValue(type, out var deliver))
            _logger.LogInformation("Networked {Event} from player {Player}: {Handlers}", type, player, deliver(reader, player));
        else
            _logger.LogInformation("Networked {Event} from player {Player}: no handlers here", type, player);
    }

    private string Deliver<T>(NetDataReader reader, uint player) where T : struct
    {
        var networkEvent = (T)Get(reader, typeof(T));
        return $"{Run(ref networkEvent, raising: false)} handler(s) ran, {Show(networkEvent)}";
    }

    /// <summary>An event's fields as they arrived, e.g. "{ RefId=1, Sequence=idle }", so the log shows what this client was given.</summary>
    private static string Show(object? value) => value switch
    {
        System.Collections.IList list => $"[{string.Join(", ", list.Cast<object>().Select(Show))}]",
        _ when value is null || value.GetType().IsPrimitive || value.GetType().GetMethod("ToString", Type.EmptyTypes)!.DeclaringType != typeof(ValueType)
            => Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture) ?? "null",
        _ => $"{{ {string.Join(", ", Fields(value.GetType()).Select(f => $"{f.Name}={Show(f.GetValue(value))}"))} }}",
    };

    private int Run<T>(ref T networkEvent, bool raising) where T : struct
    {
        var handlers = Handlers<T>();
        var context = new EventContext(raising, null, null);
        foreach (var stage in Accepted)
        {
            foreach (var handler in handlers)
                handler.Run(stage, ref networkEvent, context);
        }
        return handlers.Count;
    }

    /// <summary>Made from the container on first use, ordered so a mod's handlers follow those of the mods it names in After.</summary>
    private List<INetworkedEventHandlers<T>> Handlers<T>() where T : struct
    {
        if (_handlers.TryGetValue(typeof(T), out var made))
            return (List<INetworkedEventHandlers<T>>)made;
        var pending = _declared.GetValueOrDefault(typeof(T), [])
            .Select(type => (INetworkedEventHandlers<T>)_resolver.Resolve(type)!)
            .ToList();
        var ordered = new List<INetworkedEventHandlers<T>>();
        while (pending.Count > 0)
        {
            var next = pending.FirstOrDefault(h => !h.After.Any(mod => pending.Any(p => p != h && p.Mod == mod))) ?? pending[0];
            pending.Remove(next);
            ordered.Add(next);
        }
        _handlers[typeof(T)] = ordered;
        return ordered;
    }

    private void Put(NetDataWriter writer, object value, Type type)
    {
        if (type == typeof(EntityHandle))
        {
            var entity = ((EntityHandle)value).Entity;
            writer.Put(!entity.IsNull && entity.TryGetComponent(out MetadataComponent metadata) ? metadata.NetId.RawValue : 0UL);
        }
        else if (Nullable.GetUnderlyingType(type) is { } inner)
        {
            // A boxed nullable is its value or null: whether there is one, then the value.
            writer.Put(value is not null);
            if (value is not null)
                Put(writer, value, inner);
        }
        else if (type == typeof(string))
            writer.Put((string)value);
        else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
        {
            var list = (System.Collections.IList)value;
            writer.Put(list.Count);
            foreach (var item in list)
                Put(writer, item!, type.GetGenericArguments()[0]);
        }
        else if (Raw(type))
            PutRawMethod.MakeGenericMethod(type).Invoke(null, [writer, value]);
        else
        {
            foreach (var field in Fields(type))
                Put(writer, field.GetValue(value)!, field.FieldType);
        }
    }

    private object Get(NetDataReader reader, Type type)
    {
        if (type == typeof(EntityHandle))
            return _entities.TryGetEntityByNetworkId(new(reader.GetULong()), out var entity) ? new EntityHandle(entity.Value) : default;
        if (Nullable.GetUnderlyingType(type) is { } inner)
            return reader.GetBool() ? Get(reader, inner) : null!;
        if (type == typeof(string))
            return reader.GetString();
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
        {
            var list = (System.Collections.IList)Activator.CreateInstance(type)!;
            for (int i = 0, count = reader.GetInt(); i < count; i++)
                list.Add(Get(reader, type.GetGenericArguments()[0]));
            return list;
        }
        if (Raw(type))
            return GetRawMethod.MakeGenericMethod(type).Invoke(null, [reader])!;
        var value = RuntimeHelpers.GetUninitializedObject(type);
        foreach (var field in Fields(type))
            field.SetValue(value, Get(reader, field.FieldType));
        return value;
    }

    private static IEnumerable<FieldInfo> Fields(Type type)
        => type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).OrderBy(f => f.MetadataToken);

    /// <summary>A value with no entity anywhere in it travels as its bytes.</summary>
    private static bool Raw(Type type) => type != typeof(EntityHandle) && Nullable.GetUnderlyingType(type) is null &&
        (type.IsPrimitive || type.IsEnum || type.IsValueType && Fields(type).All(f => Raw(f.FieldType)));

    private static void PutRaw<T>(NetDataWriter writer, object value) where T : unmanaged
    {
        var typed = (T)value;
        writer.PutBlob(MemoryMarshal.AsBytes(new ReadOnlySpan<T>(in typed)));
    }

    private static T GetRaw<T>(NetDataReader reader) where T : unmanaged => MemoryMarshal.Read<T>(reader.GetBlob());
}
