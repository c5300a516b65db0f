using System.ComponentModel;
using BraviLor.Api.ECS.Components;
using BraviLor.SDK.Archetypes;
using BraviLor.SDK.Chunks;
using BraviLor.SDK.Entities;

namespace OblivionMP.SDK.Archetypes.Mixins;

/// <summary>
/// <c>mapped-actor</c> — <see cref="MappedActor"/>. Generated accessors for
/// <c>pawn</c>; regenerate rather than editing.
/// </summary>
[EditorBrowsable(EditorBrowsableState.Never)]
public static class MappedActorAccessors
{
    /// <summary>True when <paramref name="handle"/> has the backing component.</summary>
    public static bool Has(in EntityHandle handle) =>
        handle.HasComponent<MappingComponent<nint>>();

    /// <summary>Reads <c>pawn</c> (<c>pointer</c>, always) from <paramref name="handle"/>.</summary>
    public static nint GetPawn(in EntityHandle handle) =>
        handle.GetComponent<MappingComponent<nint>>().GameObject;

    /// <summary>Optional read of <c>pawn</c> (<c>pointer</c>, always); false when absent.</summary>
    public static bool TryGetPawn(in EntityHandle handle, out nint value)
    {
        // Pawn is the GameObject pointer held in MappingComponent<nint>. When the component is
        // absent, the method returns false and the out value is zero.
        if (handle.TryGetComponent<MappingComponent<nint>>(out var component))
        {
            value = component.GameObject;
            return true;
        }
        // A zero pointer is also the result of a miss, so callers should rely on the return value
        // and not on the pointer.
        value = default;
        return false;
    }

    /// <summary>Reads <c>pawn</c> for the entity at <paramref name="index"/> in <paramref name="chunk"/>.</summary>
    public static nint GetPawn(in ComponentChunk chunk, int index) =>
        chunk.As<MappingComponent<nint>>(index).GameObject;

    /// <summary>The backing components — registry fact, constant folds.</summary>
    public static ComponentSet Components { get; } = ComponentSet.Of<MappingComponent<nint>>();
}
