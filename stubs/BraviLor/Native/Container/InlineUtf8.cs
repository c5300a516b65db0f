// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using System.Text;
using System.Text.Unicode;

namespace BraviLor.Native.Container;

/// <summary>What the inline strings of every size share: NUL-terminated UTF-8 in a zeroed buffer.</summary>
internal static class InlineUtf8
{
    /// <summary>One byte is kept back for the terminator, which the zeroed buffer already holds.</summary>
    public static void Write(Span<byte> buffer, string value) => Utf8.FromUtf16(value, buffer[..^1], out _, out _);

    public static string Read(ReadOnlySpan<byte> buffer)
    {
        var length = buffer.IndexOf((byte)0);
        return Encoding.UTF8.GetString(length < 0 ? buffer : buffer[..length]);
    }

    public static int Hash(ReadOnlySpan<byte> buffer)
    {
        var hash = new HashCode();
        hash.AddBytes(buffer);
        return hash.ToHashCode();
    }
}
