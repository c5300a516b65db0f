// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using BraviLor.Cef.Messaging;

namespace BraviLor.Cef.Rpc;

/// <summary>The game-side handlers pages can call, by name.</summary>
public class CefRpcHandlerRegistry
{
    private readonly Dictionary<string, Action<string>> _handlers = [];

    public IReadOnlyDictionary<string, Action<string>> Handlers => _handlers;

    public void Add(string name, Action<string> handler) => _handlers[name] = handler;
}

/// <summary>
/// Makes each RPC handler a page callback, before the configuration is frozen. The binding is made
/// once; a later call (the game starting the UI again) finds it made.
/// </summary>
public class CefRpcBinder(CefRpcHandlerRegistry handlers, PageMessageCallbackRegistry callbacks)
{
    private bool _bound;

    public void BindAll()
    {
        if (_bound)
            return;
        foreach (var (name, handler) in handlers.Handlers)
            callbacks.Register(name, handler);
        _bound = true;
    }
}
