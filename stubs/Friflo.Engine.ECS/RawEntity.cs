// Part of a stand-in for the Friflo.Engine.ECS library, written from the project's callers.
namespace Friflo.Engine.ECS;

/// <summary>
/// The id of an entity without its store, so it is unmanaged and can be handed to native code by
/// value or by pointer. The default value (id 0) stands for "no entity".
/// Get one from <see cref="Entity.RawEntity"/>; turn it back with
/// <see cref="EntityStore.GetEntityByRawEntity"/>.
/// </summary>
public readonly struct RawEntity : IEquatable<RawEntity>
{
    public readonly int Id;

    public RawEntity(int id) => Id = id;

    public bool Equals(RawEntity other) => Id == other.Id;

    public override bool Equals(object? obj) => obj is RawEntity other && Equals(other);

    public override int GetHashCode() => Id;

    public override string ToString() => $"id: {Id}";

    public static bool operator ==(RawEntity left, RawEntity right) => left.Id == right.Id;

    public static bool operator !=(RawEntity left, RawEntity right) => left.Id != right.Id;
}
