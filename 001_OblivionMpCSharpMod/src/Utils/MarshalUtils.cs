/*
 * Reads a null-terminated native string, returns an empty string for a null pointer, and decodes
 * UTF-16 on Windows and UTF-8 elsewhere.
 */
using System;
using System.Runtime.InteropServices;

namespace OblivionMpCSharpMod.Utils;

internal static class MarshalUtils
{
    public static String GetStringFromPtr(nint ptr)
    {
        if (ptr == nint.Zero)
        {
            return "";
        }
        
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            return Marshal.PtrToStringUni(ptr);
        }
        else
        {
            return Marshal.PtrToStringUTF8(ptr);
        }
    }
}
