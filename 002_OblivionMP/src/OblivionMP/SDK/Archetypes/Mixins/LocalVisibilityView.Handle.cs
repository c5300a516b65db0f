using System.ComponentModel;
using System.Runtime.CompilerServices;
using Friflo.Engine.ECS;
using BraviLor.SDK.Chunks;
using BraviLor.SDK.Entities;

namespace OblivionMP.SDK.Archetypes.Mixins;

/// <summary>
/// The other half of <see cref="LocalVisibilityView"/>: the row's entity and the chunk query's way in.
/// </summary>
public readonly ref partial struct LocalVisibilityView
{
    /// <summary>The entity at this row: the chunk's entity column read at the row, in the prototype's world.</summary>
    public EntityHandle Handle => _prototype.At(Unsafe.Add(ref Unsafe.AsRef(in _entities), _index));

    [EditorBrowsable(EditorBrowsableState.Never)]
    public LocalVisibilityView(ComponentChunk own, ref readonly RawEntity entities, EntityHandle prototype, int index)
    {
        _own = own;
        _entities = ref entities;
        _prototype = prototype;
        _index = index;
    }

    static LocalVisibilityView IArchetypeChunkView<LocalVisibilityView>.At(ComponentChunk own, ref readonly RawEntity entities, EntityHandle prototype, int index)
        => new(own, in entities, prototype, index);
}
