// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using System.Diagnostics.CodeAnalysis;

namespace BraviLor.Api.Multiplayer.Client;

/// <summary>What a client shows the relay to be let in; written as a GUID.</summary>
public readonly record struct ConnectionTicket(Guid Value)
{
    public static ConnectionTicket Parse(string text) => new(Guid.Parse(text));

    public static bool TryParse(string? text, [NotNullWhen(true)] out ConnectionTicket? ticket)
    {
        ticket = Guid.TryParse(text, out var value) ? new ConnectionTicket(value) : null;
        return ticket != null;
    }

    public override string ToString() => Value.ToString();
}
