// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using BraviLor.Api.Attributes;
using BraviLor.Api.ECS.Managers;
using Friflo.Engine.ECS;

namespace BraviLor.Api.ECS.Components;

public static partial class MappingComponentExtensions
{
    /// <summary>
    /// Tells the game that an entity mapped to one of its objects is being deleted, while the
    /// mapping is still there, so the game can let go of the object it kept for the entity.
    /// </summary>
    public sealed partial class NativeEntityDeleteImpl : IEntityDeleteImpl, INativeBindable<NativeEntityDeleteImpl.NativeBinding>
    {
        [DeriveNativeBinding]
        public unsafe partial struct NativeBinding
        {
            public void* Target;

            /// <summary>Receives the game object the entity was mapped to and the entity.</summary>
            public delegate* unmanaged[Cdecl]<void*, nint, RawEntity, void> OnDelete;
        }

        private NativeBinding _binding;

        /// <summary>Checked before it is stored, so a rejected binding keeps the previous one.</summary>
        public void BindNative(NativeBinding binding)
        {
            binding.EnsureValid();
            _binding = binding;
        }

        /// <summary>Entities mapped to no game object are left alone.</summary>
        public unsafe void Delete(Entity entity)
        {
            if (!entity.TryGetComponent<MappingComponent<nint>>(out var mapping) || mapping.GameObject == 0)
                return;

            _binding.OnDelete(_binding.Target, mapping.GameObject, entity.RawEntity);
        }
    }
}
