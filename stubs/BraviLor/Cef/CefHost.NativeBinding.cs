// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
namespace BraviLor.Cef;

// The generated half of the [DeriveNativeBinding] struct, written by hand.
public sealed partial class CefHost
{
    public unsafe partial struct NativeBinding
    {
        public readonly bool IsValid => Target != null && GetRuntimeLibraryPath != null;

        public readonly void EnsureValid() => EnsureValid(nameof(NativeBinding));

        public readonly void EnsureValid(string path)
        {
            if (Target == null) throw new InvalidOperationException($"{path}.{nameof(Target)} is null");
            if (GetRuntimeLibraryPath == null) throw new InvalidOperationException($"{path}.{nameof(GetRuntimeLibraryPath)} is null");
        }
    }
}
