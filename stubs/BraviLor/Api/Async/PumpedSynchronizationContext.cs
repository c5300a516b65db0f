// Stand-in for the multiplayer framework the mod is built on (not to be had): only what the
// project's code calls. A synchronization context whose continuations run when it is pumped.
using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;

namespace BraviLor.Api.Async;

/// <summary>
/// Async work started with <see cref="Start"/> posts its continuations here; they run on the
/// caller's thread, one batch per <see cref="Pump"/>, so a task spans as many pumps as it yields.
/// </summary>
public sealed class PumpedSynchronizationContext(ILogger logger) : SynchronizationContext
{
    private readonly ConcurrentQueue<(SendOrPostCallback Callback, object? State)> _queue = new();

    public override void Post(SendOrPostCallback d, object? state) => _queue.Enqueue((d, state));

    public override void Send(SendOrPostCallback d, object? state) => d(state);

    /// <summary>Runs <paramref name="action"/> with this context current.</summary>
    public void Start(Action action) => RunCurrent(action);

    /// <summary>Runs the continuations queued before this call; those they queue wait for the next pump.</summary>
    public void Pump() => RunCurrent(() =>
    {
        for (var n = _queue.Count; n > 0 && _queue.TryDequeue(out var item); n--)
        {
            try
            {
                item.Callback(item.State);
            }
            catch (Exception e)
            {
                logger.LogError(e, "Pumped continuation threw");
            }
        }
    });

    private void RunCurrent(Action action)
    {
        var previous = Current;
        SetSynchronizationContext(this);
        try
        {
            action();
        }
        finally
        {
            SetSynchronizationContext(previous);
        }
    }
}
