// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Unicode;

namespace BraviLor.Native.Container;

/// <summary>
/// A NUL-terminated UTF-8 string held inline in 256 bytes, so structs that carry it stay blittable.
/// Text longer than 255 bytes is cut at the last whole character that fits.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public unsafe struct NativeString256 : IEquatable<NativeString256>
{
    private const int Capacity = 256;

    private fixed byte _bytes[Capacity];

    public NativeString256(string value)
    {
        fixed (byte* bytes = _bytes)
        {
            // One byte is kept back for the terminator, which the zeroed buffer already holds.
            Utf8.FromUtf16(value, new Span<byte>(bytes, Capacity - 1), out _, out _);
        }
    }

    public static implicit operator NativeString256(string value) => new(value);

    public readonly string ToManaged()
    {
        fixed (byte* bytes = _bytes)
        {
            var span = new ReadOnlySpan<byte>(bytes, Capacity);
            var length = span.IndexOf((byte)0);
            return Encoding.UTF8.GetString(length < 0 ? span : span[..length]);
        }
    }

    public override readonly string ToString() => ToManaged();

    public readonly bool Equals(NativeString256 other)
    {
        fixed (byte* bytes = _bytes)
        {
            return new ReadOnlySpan<byte>(bytes, Capacity).SequenceEqual(new ReadOnlySpan<byte>(other._bytes, Capacity));
        }
    }

    public override readonly bool Equals(object? obj) => obj is NativeString256 other && Equals(other);

    public override readonly int GetHashCode()
    {
        fixed (byte* bytes = _bytes)
        {
            var hash = new HashCode();
            hash.AddBytes(new ReadOnlySpan<byte>(bytes, Capacity));
            return hash.ToHashCode();
        }
    }
}
