/*
 * Validates the binding of the nine native archetypes. IsValid reports without throwing whether
 * every archetype field is set. EnsureValid throws an InvalidOperationException that names the
 * first null field.
 */
namespace OblivionMpCSharpMod.ECS.Registry;

// The generated half of the [DeriveNativeBinding] struct, written by hand.
internal partial class NativeOblivionMpArchetypeRegistration
{
    public unsafe partial struct NativeBinding
    {
        /// <summary>
        /// True only when all nine archetype fields are set; a single null one makes the whole
        /// binding invalid.
        /// </summary>
        public readonly bool IsValid =>
            MainCharacterArchetype != null
            && DroppedItemArchetype != null
            && FurnitureArchetype != null
            && NpcArchetype != null
            && SummonArchetype != null
            && ContainerArchetype != null
            && FloraArchetype != null
            && DoorArchetype != null
            && ActivatorArchetype != null;

        /// <summary>
        /// Uses the struct's own name as the path, so a null door archetype is reported as
        /// "NativeBinding.DoorArchetype is null".
        /// </summary>
        public readonly void EnsureValid() => EnsureValid(nameof(NativeBinding));

        /// <summary>
        /// The path becomes the prefix of the field name in the message. The checks run in the
        /// order listed, so when several fields are null only the first of them is named.
        /// </summary>
        public readonly void EnsureValid(string path)
        {
            if (MainCharacterArchetype == null) throw new InvalidOperationException($"{path}.{nameof(MainCharacterArchetype)} is null");
            if (DroppedItemArchetype == null) throw new InvalidOperationException($"{path}.{nameof(DroppedItemArchetype)} is null");
            if (FurnitureArchetype == null) throw new InvalidOperationException($"{path}.{nameof(FurnitureArchetype)} is null");
            if (NpcArchetype == null) throw new InvalidOperationException($"{path}.{nameof(NpcArchetype)} is null");
            if (SummonArchetype == null) throw new InvalidOperationException($"{path}.{nameof(SummonArchetype)} is null");
            if (ContainerArchetype == null) throw new InvalidOperationException($"{path}.{nameof(ContainerArchetype)} is null");
            if (FloraArchetype == null) throw new InvalidOperationException($"{path}.{nameof(FloraArchetype)} is null");
            if (DoorArchetype == null) throw new InvalidOperationException($"{path}.{nameof(DoorArchetype)} is null");
            if (ActivatorArchetype == null) throw new InvalidOperationException($"{path}.{nameof(ActivatorArchetype)} is null");
        }
    }
}
