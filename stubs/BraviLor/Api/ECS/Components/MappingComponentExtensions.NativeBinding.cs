// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
namespace BraviLor.Api.ECS.Components;

// The generated half of the [DeriveNativeBinding] struct, written by hand.
public static partial class MappingComponentExtensions
{
    public sealed partial class NativeEntityDeleteImpl
    {
        public unsafe partial struct NativeBinding
        {
            public readonly bool IsValid => Target != null && OnDelete != null;

            public readonly void EnsureValid() => EnsureValid(nameof(NativeBinding));

            public readonly void EnsureValid(string path)
            {
                if (Target == null) throw new InvalidOperationException($"{path}.{nameof(Target)} is null");
                if (OnDelete == null) throw new InvalidOperationException($"{path}.{nameof(OnDelete)} is null");
            }
        }
    }
}
