/*
 * One received value paired with its timestamp on the sender's timeline, as stored in the
 * interpolation buffer.
 */
using System.Runtime.InteropServices;

namespace OblivionMpCSharpMod.Interpolation;

[StructLayout(LayoutKind.Sequential)]
internal readonly struct InterpolationSnapshot<T>(double timestamp, in T value) where T : unmanaged {
	public readonly double Timestamp = timestamp;
	public readonly T Value = value;
}
