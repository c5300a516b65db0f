/*
 * Checks the game's delete binding: IsValid reports whether both pointers are set, and EnsureValid
 * throws on the first null one, so BindNative keeps its previous binding.
 */
namespace OblivionMpCSharpMod.ECS.Components;

// The generated half of the [DeriveNativeBinding] struct, written by hand.
internal partial struct LocalAnimationComponent
{
    internal sealed partial class NativeEntityDeleteImpl
    {
        public unsafe partial struct NativeBinding
        {
            public readonly bool IsValid => Target != null && OnDelete != null;

            public readonly void EnsureValid() => EnsureValid(nameof(NativeBinding));

            /// <summary>
            /// The path prefixes the field name in the message, e.g. "NativeBinding.Target is
            /// null".
            /// </summary>
            public readonly void EnsureValid(string path)
            {
                // Target is checked first, so when both are null only Target is named.
                if (Target == null) throw new InvalidOperationException($"{path}.{nameof(Target)} is null");
                if (OnDelete == null) throw new InvalidOperationException($"{path}.{nameof(OnDelete)} is null");
            }
        }
    }
}
