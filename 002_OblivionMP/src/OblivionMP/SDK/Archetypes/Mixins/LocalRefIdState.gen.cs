/*
 * Reads and writes the uint RefId held in LocalRefIdComponent, either through one entity handle or
 * through a component chunk and row index. The LocalRefId struct and LocalRefIdView both route
 * their RefId property through these accessors. LocalRefIdChunkQuery makes a foreach over an
 * EntityQuery<LocalRefId> walk chunks as LocalRefIdView values instead of handles. A module
 * initializer registers the mixin's component set against five archetypes when the module loads.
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
public static class LocalRefIdAccessors
{
    /// <summary>
    /// Built once and shared by the view, the struct's queryable Components, observer registration
    /// and the Extend calls below, so all of them agree on which component marks the mixin.
    /// </summary>
    public static ComponentSet Components { get; } = ComponentSet.Of<LocalRefIdComponent>();

    public static bool Has(in EntityHandle handle) => handle.HasComponent<LocalRefIdComponent>();
    /// <summary>
    /// This client's own reference name for the entity -- its form editor id number, which
    /// names only that name.
    ///
    /// <para>
    /// Each client numbers the names it finds, so no two share one and the server's number
    /// cannot be reused: the component is this client's.
    /// </para>
    /// </summary>
    public static uint GetRefId(in EntityHandle handle) => handle.GetComponent<LocalRefIdComponent>().RefId;

    /// <summary>
    /// Unlike TryGetRefId, this has no fallback for an entity without the component.
    /// </summary>
    public static void SetRefId(in EntityHandle handle, uint value)
    {
        handle.GetComponent<LocalRefIdComponent>().RefId = value;
    }

    /// <summary>
    /// A missing component sets value to 0 and returns false, so only the return value tells an
    /// absent component from a stored id of 0.
    /// </summary>
    public static bool TryGetRefId(in EntityHandle handle, out uint value)
    {
        if (handle.TryGetComponent<LocalRefIdComponent>(out var c)) { value = c.RefId; return true; }
        value = default; return false;
    }

    /// <summary>
    /// Reads the row at index straight from the chunk, with no per-entity lookup, for code that is
    /// already walking chunks.
    /// </summary>
    public static uint GetRefId(in ComponentChunk chunk, int index) => chunk.As<LocalRefIdComponent>(index).RefId;

    public static void SetRefId(in ComponentChunk chunk, int index, in EntityHandle handle, uint value)
    {
        chunk.As<LocalRefIdComponent>(index).RefId = value;
    }
}

[EditorBrowsable(EditorBrowsableState.Never)]
public static class LocalRefIdChunkQuery
{
    /// <summary>
    /// This extension GetEnumerator is what foreach binds to, so each step yields a LocalRefIdView
    /// over one chunk row.
    /// </summary>
    public static ChunkQuery<LocalRefIdView>.Enumerator GetEnumerator(this BraviLor.SDK.Client.Entities.EntityQuery<LocalRefId> query)
        => query.Chunks<LocalRefIdView>();
}

public readonly ref partial struct LocalRefIdView : IArchetypeChunkView<LocalRefIdView>, IEntityShape
{
    /// <summary>
    /// _own and _index pick the row that RefId reads and writes.
    /// </summary>
    private readonly ComponentChunk _own;
    private readonly ref readonly Friflo.Engine.ECS.RawEntity _entities;
    private readonly EntityHandle _prototype;
    private readonly int _index;

    public static int SlotCount => 1;
    public static ComponentSet Components => LocalRefIdAccessors.Components;

    /// <summary>
    /// The view is a ref struct and cannot be stored, so Keep wraps its Handle in a LocalRefId that
    /// can outlive the chunk walk.
    /// </summary>
    public LocalRefId Keep() => new(Handle);
    public uint RefId { get => LocalRefIdAccessors.GetRefId(in _own, _index); set => LocalRefIdAccessors.SetRefId(in _own, _index, Handle, value); }
}

[EditorBrowsable(EditorBrowsableState.Never)]
internal static class LocalRefIdExtends
{
    /// <summary>
    /// ModuleInitializer runs this at module load, before other code in the module, so the five
    /// archetypes already carry the mixin when anything queries them.
    /// </summary>
    [ModuleInitializer]
    public static void Register()
    {
        BraviLor.SDK.Archetypes.ArchetypeRegistry.Extend(typeof(Common.Archetypes.Character), typeof(LocalRefId), LocalRefIdAccessors.Components);
        BraviLor.SDK.Archetypes.ArchetypeRegistry.Extend(typeof(Common.Archetypes.DroppedItem), typeof(LocalRefId), LocalRefIdAccessors.Components);
        BraviLor.SDK.Archetypes.ArchetypeRegistry.Extend(typeof(Common.Archetypes.Furniture), typeof(LocalRefId), LocalRefIdAccessors.Components);
        BraviLor.SDK.Archetypes.ArchetypeRegistry.Extend(typeof(Common.Archetypes.Container), typeof(LocalRefId), LocalRefIdAccessors.Components);
        BraviLor.SDK.Archetypes.ArchetypeRegistry.Extend(typeof(Common.Archetypes.Flora), typeof(LocalRefId), LocalRefIdAccessors.Components);
    }
}
