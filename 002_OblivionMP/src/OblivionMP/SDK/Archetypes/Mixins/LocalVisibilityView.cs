using System.ComponentModel;
using System.Runtime.CompilerServices;
using Friflo.Engine.ECS;
using BraviLor.SDK.Archetypes;
using BraviLor.SDK.Chunks;
using BraviLor.SDK.Entities;
using OblivionMpCSharpMod.ECS.Components;

namespace OblivionMP.SDK.Archetypes.Mixins;

/// <summary>
/// The <c>local-visibility</c> view of a chunk — typed column access for
/// each component's fields. The shape's <see cref="Handle"/> only flows
/// out of <see cref="Keep"/>.
/// </summary>
public readonly ref partial struct LocalVisibilityView : IArchetypeChunkView<LocalVisibilityView>, IEntityShape
{
    /// <summary>
    /// Chunk column read by Hidden. Each view reads one slot, at _index.
    /// </summary>
    readonly ComponentChunk _own;
    readonly ref readonly RawEntity _entities;
    readonly EntityHandle _prototype;
    readonly int _index;

    /// <summary>Prototype slots in this shape.</summary>
    public static int SlotCount => 1;
    /// <summary>Every component this view reads or writes — coverage membership.</summary>
    public static ComponentSet Components => LocalVisibilityAccessors.Components;

    /// <summary>Escapes the shape's <see cref="Handle"/>.</summary>
    public LocalVisibility Keep() => new LocalVisibility(Handle);

    /// <summary>Property <c>hidden</c> on <c>local-visibility</c>.</summary>
    public float Hidden
    {
        // Reads the column slot directly, without looking up the entity handle.
        get => LocalVisibilityAccessors.GetHidden(in _own, _index);
        // Handle is passed through, but the chunk overload writes only by column and index.
        set => LocalVisibilityAccessors.SetHidden(in _own, _index, Handle, value);
    }
}

/// <summary>Column-bind adapter — <c>query.Chunks&lt;T&gt;()</c> over this archetype.</summary>
[EditorBrowsable(EditorBrowsableState.Never)]
public static class LocalVisibilityChunkQuery
{
    /// <summary>Enumerates this archetype bound to this query's current chunks.</summary>
    public static ChunkQuery<LocalVisibilityView>.Enumerator GetEnumerator(
        this BraviLor.SDK.Client.Entities.EntityQuery<LocalVisibility> query)
        => query.Chunks<LocalVisibilityView>();
}
