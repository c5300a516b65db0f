/*
 * Checks the HUD's native binding, which needs both the Target and the ShowMessage pointer to be
 * set.
 */
namespace OblivionMpCSharpMod;

// The generated half of the [DeriveNativeBinding] struct, written by hand.
internal partial class NativeHudControl
{
    public unsafe partial struct NativeBinding
    {
        public bool IsValid => Target != null && ShowMessage != null;

        public void EnsureValid()
        {
            EnsureValid(nameof(NativeBinding));
        }

        /// <summary>
        /// Target is checked before ShowMessage, so if both are null the message names Target. The
        /// path is the prefix, and it is "NativeBinding" when the parameterless overload is used.
        /// </summary>
        public void EnsureValid(string path)
        {
            if (Target == null)
            {
                throw new InvalidOperationException($"{path}.{nameof(Target)} is null");
            }

            if (ShowMessage == null)
            {
                throw new InvalidOperationException($"{path}.{nameof(ShowMessage)} is null");
            }
        }
    }
}
