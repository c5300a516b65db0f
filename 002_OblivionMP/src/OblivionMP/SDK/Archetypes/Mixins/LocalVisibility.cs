/*
 * Attaches a float Hidden value, held in LocalVisibilityComponent, to MainCharacter entities as an
 * unreplicated mixin. LocalVisibility wraps one entity handle. LocalVisibilityView reads the same
 * field by chunk slot while chunks are enumerated. LocalVisibilityOnMainCharacter reaches it
 * straight from a MainCharacter. Every one of these paths ends in LocalVisibilityAccessors, so the
 * component type and its Hidden field are named in one place. A module initializer records the
 * MainCharacter extension with ArchetypeRegistry when the assembly's module loads, before other
 * code in the module runs.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Friflo.Engine.ECS;
using OblivionMpCSharpMod.ECS.Components;
using OblivionMp.Sdk.Common.Archetypes;
using BraviLor.SDK.Entities;
using BraviLor.SDK.Archetypes;
using BraviLor.SDK.Attributes;
using BraviLor.SDK.Chunks;

namespace OblivionMp.Sdk.Archetypes.Mixins
{
    /// <summary>
    /// The attributes declare the mixin as unreplicated, extending MainCharacter, with
    /// LocalVisibilityComponent as its explicit component; LocalVisibilityExtends records the same
    /// host and component set at run time.
    /// </summary>
    [ArchetypeMixin(Replication.None)]
    [Extends(typeof(MainCharacter))]
    [ExplicitComponent(typeof(LocalVisibilityComponent))]
    public readonly struct LocalVisibility : IArchetypeMixin, IArchetypeQueryable, IEntityShape
    {
        /// <summary>
        /// This handle is the struct's only state, so copies of the struct carry the same handle
        /// value.
        /// </summary>
        private readonly EntityHandle _handle;
        /// <summary>
        /// Each read and write goes to the component through the accessors, and nothing is cached
        /// in the struct, which is how a readonly struct can still offer a setter.
        /// </summary>
        public float Hidden { get => LocalVisibilityAccessors.GetHidden(in _handle); set => LocalVisibilityAccessors.SetHidden(in _handle, value); }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public LocalVisibility(EntityHandle handle)
        {
            _handle = handle;
        }

        /// <summary>
        /// Besides the constructor, the init accessor is the only way _handle gets set.
        /// </summary>
        EntityHandle IArchetypeQueryable.Handle { get => _handle; init => _handle = value; }
        EntityHandle IEntityShape.Handle => _handle;
        /// <summary>
        /// Returns the one shared set from LocalVisibilityAccessors, the same instance that
        /// ObserveCreated and ObserveDeleted register against.
        /// </summary>
        ComponentSet IArchetypeQueryable.Components => LocalVisibilityAccessors.Components;

        /// <summary>
        /// Unlike the ref struct view, this struct can be stored in fields and collections, so Keep
        /// here just returns a copy.
        /// </summary>
        public LocalVisibility Keep() => this;

        /// <summary>
        /// Handlers are keyed by the component set, not by the mixin type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static void ObserveCreated(EntityHandler handler) => CreateHandlerRegistry.Observe(LocalVisibilityAccessors.Components, handler);

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static void ObserveDeleted(EntityHandler handler) => DeleteHandlerRegistry.Observe(LocalVisibilityAccessors.Components, handler);
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public static class LocalVisibilityAccessors
    {
        /// <summary>
        /// Built once by the static initializer and reused by every Components member in this file.
        /// </summary>
        public static ComponentSet Components { get; } = ComponentSet.Of<LocalVisibilityComponent>();
        public static bool Has(in EntityHandle handle) => handle.HasComponent<LocalVisibilityComponent>();
        public static float GetHidden(in EntityHandle handle)
            => handle.GetComponent<LocalVisibilityComponent>().Hidden;
        public static void SetHidden(in EntityHandle handle, float value)
            => handle.GetComponent<LocalVisibilityComponent>().Hidden = value;
        /// <summary>
        /// On an entity without the component, value is 0f and the result is false, whereas
        /// GetHidden makes no presence check.
        /// </summary>
        public static bool TryGetHidden(in EntityHandle handle, out float value)
        {
            if (handle.TryGetComponent(out LocalVisibilityComponent component))
            {
                value = component.Hidden;
                return true;
            }
            value = default;
            return false;
        }
        /// <summary>
        /// index is the slot inside the chunk, as the view holds it in _index.
        /// </summary>
        public static float GetHidden(in ComponentChunk chunk, int index)
            => chunk.As<LocalVisibilityComponent>(index).Hidden;
        public static void SetHidden(in ComponentChunk chunk, int index, in EntityHandle handle, float value)
             => chunk.As<LocalVisibilityComponent>(index).Hidden = value;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal static class LocalVisibilityExtends
    {
        /// <summary>
        /// Runs once when the module loads, so the extension is in place before other code in the
        /// module can query for it.
        /// </summary>
        [ModuleInitializer]
        public static void Register()
        {
            ArchetypeRegistry.Extend(typeof(MainCharacter), typeof(LocalVisibility), LocalVisibilityAccessors.Components);
        }
    }

    public readonly ref partial struct LocalVisibilityView : IArchetypeChunkView<LocalVisibilityView>, IEntityShape
    {
        private readonly ComponentChunk _own;
        private readonly ref readonly RawEntity _entities;
        private readonly EntityHandle _prototype;
        private readonly int _index;
        public static int SlotCount => 1;
        public static ComponentSet Components => LocalVisibilityAccessors.Components;
        public LocalVisibility Keep() => new(Handle);
        /// <summary>
        /// Both accessors work on the chunk slot given by _own and _index rather than looking the
        /// entity up.
        /// </summary>
        public float Hidden { get => LocalVisibilityAccessors.GetHidden(in _own, _index); set { ref readonly var own = ref _own; var i = _index; var handle = Handle; LocalVisibilityAccessors.SetHidden(in own, i, in handle, value); } }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public static class LocalVisibilityChunkQuery
    {
        public static ChunkQuery<LocalVisibilityView>.Enumerator GetEnumerator(this BraviLor.SDK.Client.Entities.EntityQuery<LocalVisibility> query) => query.Chunks<LocalVisibilityView>();
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public static class LocalVisibilityOnMainCharacter
    {
        /// <summary>
        /// Unsafe.AsRef turns the in reference into the ref that EntityHandle.Of takes, without
        /// copying the shape.
        /// </summary>
        public static float get_Hidden(in MainCharacter shape) { var handle = EntityHandle.Of(ref Unsafe.AsRef(in shape)); return LocalVisibilityAccessors.GetHidden(in handle); }
        public static void set_Hidden(in MainCharacter shape, float value) { var handle = EntityHandle.Of(ref Unsafe.AsRef(in shape)); LocalVisibilityAccessors.SetHidden(in handle, value); }
        /// <summary>
        /// Same body as set_Hidden, but callable with extension-method syntax on a MainCharacter.
        /// </summary>
        public static void SetHidden(this in MainCharacter shape, float value) { var handle = EntityHandle.Of(ref Unsafe.AsRef(in shape)); LocalVisibilityAccessors.SetHidden(in handle, value); }
    }
}
