// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
namespace BraviLor.Api.Multiplayer.RPC;

/// <summary>Which side of the relay a handler or verb belongs to.</summary>
public enum RpcSide
{
    Client,
    Server,
}

/// <summary>The RPC handler classes, declared from module initializers when their assembly loads.</summary>
public static class RpcHandlerRegistry
{
    private static readonly Lock _lock = new();
    private static readonly List<(Type Type, RpcSide Side)> _declared = [];

    /// <summary>Declaring a class again keeps it once.</summary>
    public static void Declare<T>(RpcSide side) where T : RpcBase
    {
        lock (_lock)
        {
            if (!_declared.Contains((typeof(T), side)))
                _declared.Add((typeof(T), side));
        }
    }

    internal static IReadOnlyList<Type> Declared(RpcSide side)
    {
        lock (_lock)
        {
            return [.. _declared.Where(d => d.Side == side).Select(d => d.Type)];
        }
    }
}
