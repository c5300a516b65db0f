// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;

namespace BraviLor.Api.Async;

/// <summary>
/// Work queued from any thread (input callbacks, the network thread) to run later on the thread that
/// pumps the scheduler, where the world may be touched. Each work item is given the scheduler, so it
/// can queue follow-up work; the state arguments are passed through so callers can use static
/// lambdas.
/// </summary>
public sealed class Scheduler(ILogger logger)
{
    private readonly ConcurrentQueue<Action<Scheduler>> _queue = new();

    public void Schedule(Action<Scheduler> work) => _queue.Enqueue(work);

    public void Schedule<T1>(Action<Scheduler, T1> work, T1 arg1)
        => _queue.Enqueue(s => work(s, arg1));

    public void Schedule<T1, T2>(Action<Scheduler, T1, T2> work, T1 arg1, T2 arg2)
        => _queue.Enqueue(s => work(s, arg1, arg2));

    public void Schedule<T1, T2, T3>(Action<Scheduler, T1, T2, T3> work, T1 arg1, T2 arg2, T3 arg3)
        => _queue.Enqueue(s => work(s, arg1, arg2, arg3));

    /// <summary>
    /// Runs the work queued before this call; work queued meanwhile waits for the next pump. A
    /// failing item is logged and does not keep the others from running.
    /// </summary>
    internal void RunPending()
    {
        for (var n = _queue.Count; n > 0 && _queue.TryDequeue(out var work); n--)
        {
            try
            {
                work(this);
            }
            catch (Exception e)
            {
                logger.LogError(e, "Scheduled work threw");
            }
        }
    }
}
