/*
 * Checks the character creator's native binding. IsValid tests Target, Open and IsAnyOpen without
 * throwing, and EnsureValid throws for the first of them that is null.
 */
namespace OblivionMpCSharpMod;

// The generated half of the [DeriveNativeBinding] struct, written by hand.
internal partial class NativeCharacterCreatorControl
{
    public unsafe partial struct NativeBinding
    {
        public bool IsValid => Target != null && Open != null && IsAnyOpen != null;

        public void EnsureValid()
        {
            EnsureValid(nameof(NativeBinding));
        }

        /// <summary>
        /// The path prefixes the field name in the message. With Target and Open both null, only
        /// "&lt;path&gt;.Target is null" is thrown, because the checks stop at the first failure.
        /// </summary>
        public void EnsureValid(string path)
        {
            if (Target == null)
            {
                throw new InvalidOperationException($"{path}.{nameof(Target)} is null");
            }

            if (Open == null)
            {
                throw new InvalidOperationException($"{path}.{nameof(Open)} is null");
            }

            if (IsAnyOpen == null)
            {
                throw new InvalidOperationException($"{path}.{nameof(IsAnyOpen)} is null");
            }
        }
    }
}
