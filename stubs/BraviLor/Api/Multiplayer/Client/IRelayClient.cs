// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using BraviLor.Api.Async;
using BraviLor.Api.Idents;

namespace BraviLor.Api.Multiplayer.Client;

/// <summary>The client's connection to the relay server.</summary>
public interface IRelayClient
{
    /// <summary>The round trip to the relay, in milliseconds, each time it is measured anew.</summary>
    event Action<int>? OnPingUpdated;

    /// <summary>The local player's id while connected; null before the relay's welcome and after a disconnect.</summary>
    PlayerId? PlayerId { get; }

    /// <summary>Work for the relay, run on the world's thread in the frame.</summary>
    Scheduler Scheduler { get; }

    /// <summary>The active cells asked for and not yet granted; null while no request is pending.</summary>
    ReadOnlyMemory<CellId>? RequestedActiveCells { get; }

    /// <summary>Asks the relay to make these the local player's active cells; the grant arrives in <c>ClientState.ActiveCells</c>.</summary>
    void RequestSetActiveCells(IEnumerable<CellId> cells);
}
