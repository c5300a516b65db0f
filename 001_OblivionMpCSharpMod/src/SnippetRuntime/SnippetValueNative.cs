using System.Runtime.InteropServices;

namespace OblivionMpCSharpMod.SnippetRuntime;

/// <summary>
/// One argument or return slot as the native side lays it out: a <see cref="SnippetType"/> tag
/// byte, then a union of the numeric, bool and pointer values. A <c>WString</c> is a UTF-8 byte
/// payload given by pointer and length, so its length sits after the union's pointer.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 24)]
public struct SnippetValueNative
{
    [FieldOffset(0)] public byte Type;

    [FieldOffset(8)] public float F32;
    [FieldOffset(8)] public double F64;
    [FieldOffset(8)] public int I32;
    [FieldOffset(8)] public long I64;
    [FieldOffset(8)] public byte B;
    [FieldOffset(8)] public ulong Ptr;

    [FieldOffset(8)] public nint Str;
    [FieldOffset(16)] public int StrLen;
}
