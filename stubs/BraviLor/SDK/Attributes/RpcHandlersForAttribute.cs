// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
namespace BraviLor.SDK.Attributes;

/// <summary>Marks the class that sends and handles the RPC messages declared by <see cref="Contracts"/>.</summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class RpcHandlersForAttribute(Type contracts) : Attribute
{
    public Type Contracts { get; } = contracts;
}
