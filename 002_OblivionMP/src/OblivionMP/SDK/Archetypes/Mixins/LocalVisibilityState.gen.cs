/*
 * Static accessors for the Hidden float in LocalVisibilityComponent. Each value can be reached by
 * entity handle or by chunk row, and every accessor is hidden from editor completion.
 * LocalVisibility routes its Hidden property through the handle pair.
 */
using OblivionMpCSharpMod.ECS.Components;
using BraviLor.SDK.Archetypes;
using BraviLor.SDK.Attributes;
using BraviLor.SDK.Chunks;
using BraviLor.SDK.Entities;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace OblivionMP.SDK.Archetypes.Mixins;

[EditorBrowsable(EditorBrowsableState.Never)]
public static class LocalVisibilityAccessors
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static ComponentSet Components { get; } = ComponentSet.Of<LocalVisibilityComponent>();

    [EditorBrowsable(EditorBrowsableState.Never)]
    public static bool Has(in EntityHandle handle) => handle.HasComponent<LocalVisibilityComponent>();
    /// <summary>How much of the model is held back; leaves zero so each change is one pass
    /// over the node tree.</summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static float GetHidden(in EntityHandle handle) => handle.GetComponent<LocalVisibilityComponent>().Hidden;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public static void SetHidden(in EntityHandle handle, float value)
    {
        handle.GetComponent<LocalVisibilityComponent>().Hidden = value;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public static bool TryGetHidden(in EntityHandle handle, out float value)
    {
        // A missing component yields 0 and false, so a stored Hidden of 0 is told apart only by
        // the return value.
        if (handle.TryGetComponent<LocalVisibilityComponent>(out var c)) { value = c.Hidden; return true; }
        value = default; return false;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public static float GetHidden(in ComponentChunk chunk, int index) => chunk.As<LocalVisibilityComponent>(index).Hidden;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public static void SetHidden(in ComponentChunk chunk, int index, in EntityHandle handle, float value)
    {
        // Writes the chunk row in place; index must address a row of that chunk.
        chunk.As<LocalVisibilityComponent>(index).Hidden = value;
    }
}
