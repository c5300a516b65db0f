/*
 * Exposes the nint GameObject field of MappingComponent<nint> as a read-only Pawn value on
 * MainCharacter and Npc entities, as an unreplicated mixin. MappedActor wraps a single entity
 * handle, and MappedActorView reads the field by chunk slot during chunk enumeration.
 * MappedActorOnMainCharacter and MappedActorOnNpc read it straight from either host shape. All of
 * these go through MappedActorAccessors. Two module initializers run at load: one registers
 * MappedActor with IndexRegistry, and the other records both host archetypes with
 * ArchetypeRegistry.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Friflo.Engine.ECS;
using BraviLor.Api.ECS.Components;
using OblivionMp.Sdk.Common.Archetypes;
using BraviLor.SDK.Entities;
using BraviLor.SDK.Attributes;
using BraviLor.SDK.Archetypes;
using BraviLor.SDK.Chunks;

namespace OblivionMp.Sdk.Archetypes.Mixins
{
    /// <summary>
    /// The two Extends attributes name both hosts, matching the two ArchetypeRegistry.Extend calls
    /// in MappedActorExtends.
    /// </summary>
    [ArchetypeMixin(Replication.None)]
    [Extends(typeof(MainCharacter))]
    [Extends(typeof(Npc))]
    [ExplicitComponent(typeof(MappingComponent<nint>))]
    public readonly struct MappedActor : IArchetypeMixin, IArchetypeQueryable, IEntityShape, IIndexed<nint>
    {
        private readonly EntityHandle _handle;
        /// <summary>
        /// Maps Pawn onto the component's GameObject field. Neither this struct nor the accessors
        /// offer a setter, so Pawn is read-only on every path in this file.
        /// </summary>
        [ExplicitMember("GameObject")]
        public nint Pawn { get => MappedActorAccessors.GetPawn(in _handle); }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public MappedActor(EntityHandle handle)
        {
            _handle = handle;
        }

        EntityHandle IArchetypeQueryable.Handle { get => _handle; init => _handle = value; }
        EntityHandle IEntityShape.Handle => _handle;
        ComponentSet IArchetypeQueryable.Components => MappedActorAccessors.Components;

        /// <summary>
        /// Returns a copy; the view's Keep builds this same type from its slot handle, giving a
        /// value that can be stored outside chunk enumeration.
        /// </summary>
        public MappedActor Keep() => this;

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static void ObserveCreated(EntityHandler handler) => CreateHandlerRegistry.Observe(MappedActorAccessors.Components, handler);

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static void ObserveDeleted(EntityHandler handler) => DeleteHandlerRegistry.Observe(MappedActorAccessors.Components, handler);
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public static class MappedActorAccessors
    {
        public static ComponentSet Components { get; } = ComponentSet.Of<MappingComponent<nint>>();
        public static bool Has(in EntityHandle handle) => handle.HasComponent<MappingComponent<nint>>();
        public static nint GetPawn(in EntityHandle handle)
            => handle.GetComponent<MappingComponent<nint>>().GameObject;
        /// <summary>
        /// An entity without the mapping component yields a value of 0 (the nint default) and
        /// false, while GetPawn does no such check.
        /// </summary>
        public static bool TryGetPawn(in EntityHandle handle, out nint value)
        {
            if (handle.TryGetComponent(out MappingComponent<nint> component))
            {
                value = component.GameObject;
                return true;
            }
            value = default;
            return false;
        }
        /// <summary>
        /// index is the slot within the chunk, as carried in the view's _index.
        /// </summary>
        public static nint GetPawn(in ComponentChunk chunk, int index)
            => chunk.As<MappingComponent<nint>>(index).GameObject;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal static class MappedActorIndex
    {
        [ModuleInitializer]
        public static void Register()
        {
            // Passes MappedActor as the indexed type, nint as the key type and
            // MappingComponent<nint> as the component carrying it, once at module load.
            IndexRegistry.Register<MappedActor, nint, MappingComponent<nint>>();
        }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal static class MappedActorExtends
    {
        [ModuleInitializer]
        public static void Register()
        {
            // Both hosts are recorded with the same shared component set; dropping either call
            // would leave that host unregistered while the Extends attributes still name it.
            ArchetypeRegistry.Extend(typeof(MainCharacter), typeof(MappedActor), MappedActorAccessors.Components);
            ArchetypeRegistry.Extend(typeof(Npc), typeof(MappedActor), MappedActorAccessors.Components);
        }
    }

    public readonly ref partial struct MappedActorView : IArchetypeChunkView<MappedActorView>, IEntityShape
    {
        private readonly ComponentChunk _own;
        private readonly ref readonly RawEntity _entities;
        private readonly EntityHandle _prototype;
        private readonly int _index;
        public static int SlotCount => 1;
        public static ComponentSet Components => MappedActorAccessors.Components;
        public MappedActor Keep() => new(Handle);
        /// <summary>
        /// Reads GameObject from the chunk slot, with no entity lookup.
        /// </summary>
        public nint Pawn => MappedActorAccessors.GetPawn(in _own, _index);
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public static class MappedActorChunkQuery
    {
        public static ChunkQuery<MappedActorView>.Enumerator GetEnumerator(this BraviLor.SDK.Client.Entities.EntityQuery<MappedActor> query) => query.Chunks<MappedActorView>();
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public static class MappedActorOnMainCharacter
    {
        /// <summary>
        /// Unsafe.AsRef turns the in reference into the ref that EntityHandle.Of takes, without
        /// copying the shape.
        /// </summary>
        public static nint get_Pawn(in MainCharacter shape) { var handle = EntityHandle.Of(ref Unsafe.AsRef(in shape)); return MappedActorAccessors.GetPawn(in handle); }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public static class MappedActorOnNpc
    {
        /// <summary>
        /// The body is the same as MappedActorOnMainCharacter.get_Pawn; only the host parameter
        /// type differs, which is why each host gets its own class.
        /// </summary>
        public static nint get_Pawn(in Npc shape) { var handle = EntityHandle.Of(ref Unsafe.AsRef(in shape)); return MappedActorAccessors.GetPawn(in handle); }
    }
}
