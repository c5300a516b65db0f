using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Friflo.Engine.ECS;
using BraviLor.Api.Attributes;
using BraviLor.Api.ECS.Managers;

namespace OblivionMpCSharpMod.ECS.Components;

/// <summary>
/// The game's per-actor slot for playing the networked animation state on its copy of the actor.
/// The game keeps what it needs here and releases it when the entity goes, through
/// <see cref="NativeEntityDeleteImpl"/>; nothing in the mod reads it.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal partial struct LocalAnimationComponent : IComponent
{
    /// <summary>
    /// Tells the game an entity with this component is being deleted, while the component is still
    /// there, so it can release what it kept for the actor.
    /// </summary>
    internal sealed partial class NativeEntityDeleteImpl : IEntityDeleteImpl, INativeBindable<NativeEntityDeleteImpl.NativeBinding>
    {
        [DeriveNativeBinding]
        public unsafe partial struct NativeBinding
        {
            public void* Target;

            /// <summary>
            /// Receives the component in place, valid only during the call.
            /// </summary>
            public delegate* unmanaged[Cdecl]<void*, LocalAnimationComponent*, RawEntity, void> OnDelete;
        }

        private NativeBinding _binding;

        /// <summary>
        /// Checked before it is stored, so a rejected binding keeps the previous one.
        /// </summary>
        public void BindNative(NativeBinding binding)
        {
            binding.EnsureValid();
            _binding = binding;
        }

        /// <summary>
        /// Entities without the component are left alone.
        /// </summary>
        public unsafe void Delete(Entity entity)
        {
            if (!entity.HasComponent<LocalAnimationComponent>())
                return;

            _binding.OnDelete(_binding.Target,
                (LocalAnimationComponent*)Unsafe.AsPointer(ref entity.GetComponent<LocalAnimationComponent>()),
                entity.RawEntity);
        }
    }
}
