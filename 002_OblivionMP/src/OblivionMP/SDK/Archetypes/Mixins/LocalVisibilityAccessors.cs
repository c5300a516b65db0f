using System.ComponentModel;
using BraviLor.SDK.Archetypes;
using BraviLor.SDK.Chunks;
using BraviLor.SDK.Entities;
using OblivionMpCSharpMod.ECS.Components;

namespace OblivionMP.SDK.Archetypes.Mixins;

/// <summary>
/// <c>local-visibility</c> — <see cref="LocalVisibility"/>. Generated
/// accessors for <c>hidden</c>; regenerate rather than editing.
/// </summary>
[EditorBrowsable(EditorBrowsableState.Never)]
public static class LocalVisibilityAccessors
{
    /// <summary>True when <paramref name="handle"/> has the backing component.</summary>
    public static bool Has(in EntityHandle handle) =>
        handle.HasComponent<LocalVisibilityComponent>();

    /// <summary>Reads <c>hidden</c> (<c>Float</c>, always) from <paramref name="handle"/>.</summary>
    public static float GetHidden(in EntityHandle handle) =>
        handle.GetComponent<LocalVisibilityComponent>().Hidden;

    /// <summary>Writes <c>hidden</c> (<c>Float</c>, always) onto <paramref name="handle"/>.</summary>
    public static void SetHidden(in EntityHandle handle, float value) =>
        handle.GetComponent<LocalVisibilityComponent>().Hidden = value;

    /// <summary>Optional read of <c>hidden</c> (<c>Float</c>, always); false when absent.</summary>
    public static bool TryGetHidden(in EntityHandle handle, out float value)
    {
        // Use this instead of GetHidden when the entity may lack the component. GetHidden reads
        // the component directly with no presence check, while this path tests for it first.
        if (handle.TryGetComponent<LocalVisibilityComponent>(out var component))
        {
            value = component.Hidden;
            return true;
        }
        // When the component is absent, the out value is 0f. Callers must check the return value,
        // because 0f is also a value a present component can hold.
        value = default;
        return false;
    }

    /// <summary>Reads <c>hidden</c> for the entity at <paramref name="index"/> in <paramref name="chunk"/>.</summary>
    public static float GetHidden(in ComponentChunk chunk, int index) =>
        chunk.As<LocalVisibilityComponent>(index).Hidden;

    /// <summary>Writes <c>hidden</c> for the entity at <paramref name="index"/> in <paramref name="chunk"/>.</summary>
    public static void SetHidden(in ComponentChunk chunk, int index, in EntityHandle handle, float value) =>
        chunk.As<LocalVisibilityComponent>(index).Hidden = value;

    /// <summary>The backing components — registry fact, constant folds.</summary>
    public static ComponentSet Components { get; } = ComponentSet.Of<LocalVisibilityComponent>();
}
