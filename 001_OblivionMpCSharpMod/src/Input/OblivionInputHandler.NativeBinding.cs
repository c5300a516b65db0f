/*
 * Checks the input handler's native binding, which needs Target, BindKeydown and CanApplyInput all
 * set.
 */
namespace OblivionMpCSharpMod.Input;

// The generated half of the [DeriveNativeBinding] struct, written by hand.
internal partial class OblivionInputHandler
{
    public unsafe partial struct NativeBinding
    {
        public readonly bool IsValid => Target != null && BindKeydown != null && CanApplyInput != null;

        /// <summary>
        /// Passes "NativeBinding" as the path, so a missing BindKeydown throws
        /// "NativeBinding.BindKeydown is null".
        /// </summary>
        public readonly void EnsureValid() => EnsureValid(nameof(NativeBinding));

        public readonly void EnsureValid(string path)
        {
            // Stops at the first null field in this order, so each throw names only one missing
            // pointer.
            if (Target == null) throw new InvalidOperationException($"{path}.{nameof(Target)} is null");
            if (BindKeydown == null) throw new InvalidOperationException($"{path}.{nameof(BindKeydown)} is null");
            if (CanApplyInput == null) throw new InvalidOperationException($"{path}.{nameof(CanApplyInput)} is null");
        }
    }
}
