// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using BraviLor.Api.Async;
using BraviLor.Cef.Content;
using Microsoft.Extensions.Logging;

namespace BraviLor.Cef.Messaging;

/// <summary>Where the host hands a message a page posted, on the browser's thread: the callback's name and its payload.</summary>
public sealed class PageMessageSink(Action<string, string> deliver)
{
    public Action<string, string> Deliver { get; } = deliver;
}

/// <summary>Carries messages to the pages; the web-UI host is the transport.</summary>
public interface IPageMessageTransport
{
}

/// <summary>Sends messages to pages through the <see cref="IPageMessageTransport"/>.</summary>
public class PageMessaging
{
}

/// <summary>Connects the page messaging when the web UI starts; the host registers it.</summary>
public class CefMessagingStartup
{
}

/// <summary>Work queued from the browser's thread, run on the game's thread by <see cref="CefMessagePump"/>.</summary>
public class GameThreadQueue(ILogger logger)
{
    private readonly Scheduler _scheduler = new(logger);

    public void Enqueue(Action work) => _scheduler.Schedule(static (_, work) => work(), work);

    /// <summary>Runs the work queued before the call; a failing item is logged and the others still run.</summary>
    public void RunPending() => _scheduler.RunPending();
}

/// <summary>The page callbacks by name; fixed once the configuration is frozen.</summary>
public class PageMessageCallbackRegistry
{
    private readonly Dictionary<string, Action<string>> _callbacks = [];
    private bool _frozen;

    public void Register(string name, Action<string> callback)
    {
        if (_frozen)
            throw new InvalidOperationException($"Page callback '{name}' comes after the web-UI configuration was frozen.");
        _callbacks[name] = callback;
    }

    /// <summary>A message for no registered callback is dropped.</summary>
    public void Invoke(string name, string payload) => _callbacks.GetValueOrDefault(name)?.Invoke(payload);

    internal void Freeze() => _frozen = true;
}

/// <summary>Moves what pages post from the browser's thread to the game's, where the callbacks run.</summary>
public class PageMessageDispatcher(GameThreadQueue queue, PageMessageCallbackRegistry callbacks)
{
    public void CefUiDeliver(string name, string payload) => queue.Enqueue(() => callbacks.Invoke(name, payload));
}

/// <summary>Runs on the game's thread, once a frame, what pages posted since.</summary>
public class CefMessagePump(GameThreadQueue queue)
{
    public void Pump() => queue.RunPending();
}

/// <summary>Fixes the web UI's callbacks and folders when the game starts, so pages see one set throughout.</summary>
public class CefConfiguration(PageMessageCallbackRegistry callbacks, CefContentSettings content)
{
    public void Freeze()
    {
        callbacks.Freeze();
        content.Freeze();
    }
}
