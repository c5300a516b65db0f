// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using Friflo.Engine.ECS;

namespace BraviLor.SDK.Common.Entities;

/// <summary>The older API that hands out the wrappers; a wrapper keeps the one it came from.</summary>
public interface ISynchronizationApi
{
}

/// <summary>The older API's players, as wrappers of type <typeparamref name="T"/>.</summary>
public interface ISynchronizationApi<T> : ISynchronizationApi where T : struct, IReadyEntity<T>
{
    /// <summary>Throws while there is no local player.</summary>
    T RequireLocalPlayer();

    T? LocalPlayer { get; }

    IEnumerable<T> AllPlayers { get; }
}

/// <summary>
/// A wrapper of one entity, paired with the API it came from; generic code builds and unpacks it
/// through these two members.
/// </summary>
public interface IReadyEntity<TSelf> where TSelf : struct, IReadyEntity<TSelf>
{
    TSelf Construct(ISynchronizationApi api, Entity entity);

    void Deconstruct(out ISynchronizationApi api, out Entity entity);
}

/// <summary>Says that <typeparamref name="TSelf"/> is a kind of <typeparamref name="TOther"/>, so that kind's extensions apply to it.</summary>
public interface IReadyConvertable<TSelf, TOther> where TSelf : struct, IReadyEntity<TSelf>
{
}

/// <summary>Any object of the world.</summary>
public readonly struct ReadyObject(ISynchronizationApi api, Entity entity)
{
    public ISynchronizationApi Api { get; } = api;

    public Entity Entity { get; } = entity;
}

/// <summary>Any character.</summary>
public readonly struct ReadyCharacter(ISynchronizationApi api, Entity entity)
{
    public ISynchronizationApi Api { get; } = api;

    public Entity Entity { get; } = entity;
}

/// <summary>Any actor; only named as a kind, no wrapper of it is made.</summary>
public readonly struct ReadyActor
{
}
