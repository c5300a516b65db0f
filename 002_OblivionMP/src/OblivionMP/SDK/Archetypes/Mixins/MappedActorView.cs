using System.ComponentModel;
using System.Runtime.CompilerServices;
using Friflo.Engine.ECS;
using BraviLor.Api.ECS.Components;
using BraviLor.SDK.Archetypes;
using BraviLor.SDK.Chunks;
using BraviLor.SDK.Entities;

namespace OblivionMP.SDK.Archetypes.Mixins;

/// <summary>
/// The <c>mapped-actor</c> view of a chunk — typed column access for
/// each component's fields. The shape's <see cref="Handle"/> only flows
/// out of <see cref="Keep"/>.
/// </summary>
public readonly ref partial struct MappedActorView : IArchetypeChunkView<MappedActorView>, IEntityShape
{
    /// <summary>
    /// Chunk column read by Pawn. The view is read-only: there is no pawn setter.
    /// </summary>
    readonly ComponentChunk _own;
    readonly ref readonly RawEntity _entities;
    readonly EntityHandle _prototype;
    readonly int _index;

    /// <summary>Prototype slots in this shape.</summary>
    public static int SlotCount => 1;
    /// <summary>Every component this view reads or writes — coverage membership.</summary>
    public static ComponentSet Components => MappedActorAccessors.Components;

    /// <summary>Escapes the shape's <see cref="Handle"/>.</summary>
    public MappedActor Keep() => new MappedActor(Handle);

    /// <summary>Property <c>pawn</c> on <c>mapped-actor</c>.</summary>
    public nint Pawn => MappedActorAccessors.GetPawn(in _own, _index);
}

/// <summary>Column-bind adapter — <c>query.Chunks&lt;T&gt;()</c> over this archetype.</summary>
[EditorBrowsable(EditorBrowsableState.Never)]
public static class MappedActorChunkQuery
{
    /// <summary>Enumerates this archetype bound to this query's current chunks.</summary>
    public static ChunkQuery<MappedActorView>.Enumerator GetEnumerator(
        this BraviLor.SDK.Client.Entities.EntityQuery<MappedActor> query)
        => query.Chunks<MappedActorView>();
}
