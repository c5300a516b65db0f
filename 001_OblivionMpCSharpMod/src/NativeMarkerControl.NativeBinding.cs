/*
 * Checks the marker control's native binding: seven pointers, the Target and six marker functions
 * for creating, setting text, destroying, visibility, opacity and style. IsValid answers without
 * throwing, and EnsureValid throws an InvalidOperationException for the first null one.
 */
namespace OblivionMpCSharpMod;

// The generated half of the [DeriveNativeBinding] struct, written by hand.
internal partial class NativeMarkerControl
{
    public unsafe partial struct NativeBinding
    {
        /// <summary>
        /// One missing function is enough to make the whole binding invalid, even when the other
        /// six pointers are set.
        /// </summary>
        public bool IsValid =>
            Target != null
            && CreateMarker != null
            && SetMarkerText != null
            && DestroyMarker != null
            && SetMarkerVisible != null
            && SetMarkerOpacity != null
            && SetMarkerStyle != null;

        public void EnsureValid()
        {
            EnsureValid(nameof(NativeBinding));
        }

        /// <summary>
        /// Checks follow the same order as IsValid. With path "Markers" and a null SetMarkerStyle,
        /// the message reads "Markers.SetMarkerStyle is null".
        /// </summary>
        public void EnsureValid(string path)
        {
            if (Target == null)
            {
                throw new InvalidOperationException($"{path}.{nameof(Target)} is null");
            }

            if (CreateMarker == null)
            {
                throw new InvalidOperationException($"{path}.{nameof(CreateMarker)} is null");
            }

            if (SetMarkerText == null)
            {
                throw new InvalidOperationException($"{path}.{nameof(SetMarkerText)} is null");
            }

            if (DestroyMarker == null)
            {
                throw new InvalidOperationException($"{path}.{nameof(DestroyMarker)} is null");
            }

            if (SetMarkerVisible == null)
            {
                throw new InvalidOperationException($"{path}.{nameof(SetMarkerVisible)} is null");
            }

            if (SetMarkerOpacity == null)
            {
                throw new InvalidOperationException($"{path}.{nameof(SetMarkerOpacity)} is null");
            }

            // SetMarkerStyle is checked last, so it is named only when every other pointer is set.
            if (SetMarkerStyle == null)
            {
                throw new InvalidOperationException($"{path}.{nameof(SetMarkerStyle)} is null");
            }
        }
    }
}
