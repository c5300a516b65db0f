/*
 * Checks the sleep-and-wait menu's binding, which needs both Target and SetHideWaitMenu set.
 */
namespace OblivionMpCSharpMod;

// The generated half of the [DeriveNativeBinding] struct, written by hand.
internal partial class NativeSleepWaitControl
{
    public unsafe partial struct NativeBinding
    {
        public bool IsValid => Target != null && SetHideWaitMenu != null;

        public void EnsureValid()
        {
            EnsureValid(nameof(NativeBinding));
        }

        /// <summary>
        /// BindNative calls the parameterless overload, so a binding with a null SetHideWaitMenu is
        /// rejected with "NativeBinding.SetHideWaitMenu is null". Target is checked first and is
        /// named instead if it is null too.
        /// </summary>
        public void EnsureValid(string path)
        {
            if (Target == null)
            {
                throw new InvalidOperationException($"{path}.{nameof(Target)} is null");
            }

            if (SetHideWaitMenu == null)
            {
                throw new InvalidOperationException($"{path}.{nameof(SetHideWaitMenu)} is null");
            }
        }
    }
}
