using System.Runtime.InteropServices;

namespace OblivionMpCSharpMod.SnippetRuntime;

/// <summary>
/// Shared wire marshalling for snippet calls: conversion between the native
/// <see cref="SnippetValueNative"/> slot layout and the managed
/// <see cref="SnippetArgValue"/> form.
/// </summary>
internal static class SnippetInterop
{
    /// <summary>Converts a wire slot into a <see cref="SnippetArgValue"/>. A
    /// <c>WString</c> copies its bytes out of the native buffer, so the returned
    /// value owns its string.</summary>
    public static SnippetArgValue ToManaged(in SnippetValueNative v)
    {
        // An unrecognised type byte throws instead of producing a value.
        return (SnippetType)v.Type switch
        {
            SnippetType.Float => new SnippetArgValue(SnippetType.Float, v.F32),
            SnippetType.Double => new SnippetArgValue(SnippetType.Double, v.F64),
            SnippetType.Int => new SnippetArgValue(SnippetType.Int, v.I32),
            SnippetType.Long => new SnippetArgValue(SnippetType.Long, v.I64),
            SnippetType.Bool => new SnippetArgValue(SnippetType.Bool, v.B != 0),
            SnippetType.Ptr => new SnippetArgValue(SnippetType.Ptr, (nint)v.Ptr),
            SnippetType.WString => new SnippetArgValue(SnippetType.WString, ReadUtf8(v.Str, v.StrLen)),
            _ => throw new ArgumentOutOfRangeException(nameof(v), v.Type, "unknown snippet value type")
        };
    }

    /// <summary>Writes a numeric/bool/pointer return back into a wire slot. A
    /// <c>WString</c> return is unsupported here and throws.</summary>
    public static void WriteNumericReturn(ref SnippetValueNative v, SnippetArgValue ret)
    {
        // The tag is written before the switch, so on the throwing paths the slot's type has
        // already been overwritten.
        v.Type = (byte)ret.Type;
        switch (ret.Type)
        {
            // These are unboxing casts and need the boxed value's exact CLR type; a boxed int
            // tagged Float throws InvalidCastException.
            case SnippetType.Float: v.F32 = (float)ret.Value!; break;
            case SnippetType.Double: v.F64 = (double)ret.Value!; break;
            case SnippetType.Int: v.I32 = (int)ret.Value!; break;
            case SnippetType.Long: v.I64 = (long)ret.Value!; break;
            case SnippetType.Bool: v.B = (byte)((bool)ret.Value! ? 1 : 0); break;
            case SnippetType.Ptr: v.Ptr = (ulong)(nint)ret.Value!; break;
            case SnippetType.WString:
                throw new ArgumentException(
                    "wstring return is written to the inline buffer, not the union", nameof(ret));
            default:
                throw new ArgumentOutOfRangeException(
                    nameof(ret), ret.Type, "unknown snippet return type");
        }
    }

    /// <summary>Decodes a UTF-8 payload of the given byte length, so no NUL
    /// terminator is needed.</summary>
    private static string ReadUtf8(nint p, int len)
    {
        // A null pointer and a non-positive length both yield an empty string, so the caller
        // cannot tell them apart from a real empty payload.
        if (p == IntPtr.Zero || len <= 0) return string.Empty;
        return Marshal.PtrToStringUTF8(p, len) ?? string.Empty;
    }
}
