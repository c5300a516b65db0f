// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
namespace BraviLor.Api.Multiplayer.RPC;

/// <summary>Who a message is for: the server, or the other clients through the relay.</summary>
public enum MessageRouting
{
    Server,
    Client,
}

/// <summary>
/// Hands out the blocks of message codes the mods' RPC verbs use, one run per routing. Codes below
/// <see cref="FirstCode"/> are the framework's own; blocks follow one another in the order asked
/// for, so clients that load the same contracts agree on every code.
/// </summary>
public class RpcOffsetProvider
{
    public const ushort FirstCode = 1024;

    private readonly Dictionary<MessageRouting, ushort> _next = [];

    /// <summary>The first code of a new block of <paramref name="count"/> codes.</summary>
    public ushort GetNextOffset(ushort count, MessageRouting routing)
    {
        var offset = _next.GetValueOrDefault(routing, FirstCode);
        _next[routing] = (ushort)(offset + count);
        return offset;
    }
}
