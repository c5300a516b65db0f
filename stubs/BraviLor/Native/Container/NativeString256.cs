// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using System.Runtime.InteropServices;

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

    public NativeString256(string value) => InlineUtf8.Write(MemoryMarshal.CreateSpan(ref _bytes[0], Capacity), value);

    public static implicit operator NativeString256(string value) => new(value);

    private readonly ReadOnlySpan<byte> Bytes => MemoryMarshal.CreateReadOnlySpan(in _bytes[0], Capacity);

    public readonly string ToManaged() => InlineUtf8.Read(Bytes);

    public override readonly string ToString() => ToManaged();

    public readonly bool Equals(NativeString256 other) => Bytes.SequenceEqual(other.Bytes);

    public override readonly bool Equals(object? obj) => obj is NativeString256 other && Equals(other);

    public override readonly int GetHashCode() => InlineUtf8.Hash(Bytes);
}
