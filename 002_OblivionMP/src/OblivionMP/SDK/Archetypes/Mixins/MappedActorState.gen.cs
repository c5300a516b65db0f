/*
 * Read-only accessors for the nint Pawn of the MappedActor mixin, which is the InGameKey field of
 * the shared MappingComponent<nint>. There are getters by handle and by chunk row but no setter,
 * which matches MappedActor's get-only Pawn.
 */
using BraviLor.Api.ECS.Components;
using BraviLor.SDK.Archetypes;
using BraviLor.SDK.Attributes;
using BraviLor.SDK.Chunks;
using BraviLor.SDK.Entities;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace OblivionMP.SDK.Archetypes.Mixins;

[EditorBrowsable(EditorBrowsableState.Never)]
public static class MappedActorAccessors
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static ComponentSet Components { get; } = ComponentSet.Of<MappingComponent<nint>>();

    [EditorBrowsable(EditorBrowsableState.Never)]
    public static bool Has(in EntityHandle handle) => handle.HasComponent<MappingComponent<nint>>();
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static nint GetPawn(in EntityHandle handle) => handle.GetComponent<MappingComponent<nint>>().InGameKey;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public static bool TryGetPawn(in EntityHandle handle, out nint value)
    {
        // Without the mapping, value becomes 0 (a zero address) and the method returns false.
        if (handle.TryGetComponent<MappingComponent<nint>>(out var c)) { value = c.InGameKey; return true; }
        value = default; return false;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public static nint GetPawn(in ComponentChunk chunk, int index) => chunk.As<MappingComponent<nint>>(index).InGameKey;

}
