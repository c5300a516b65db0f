// Part of the stand-in for the game's native side (stubs/GameHost): the argument blocks of the
// mod's host methods, laid out as the native side declares them.
using System.Runtime.InteropServices;
using System.Text;

namespace GameHost;

[StructLayout(LayoutKind.Explicit, Size = 24)]
internal struct SnippetValue
{
    [FieldOffset(0)] public byte Type;
    [FieldOffset(8)] public float F32;
    [FieldOffset(8)] public double F64;
    [FieldOffset(8)] public int I32;
    [FieldOffset(8)] public long I64;
    [FieldOffset(8)] public byte B;
    [FieldOffset(8)] public nint Str;
    [FieldOffset(16)] public int StrLen;

    /// <summary>A typed argument from text: an int, a float with a point, true/false, else a string (UTF-8 kept alive by the caller).</summary>
    public static SnippetValue Parse(string text, List<nint> keep)
    {
        if (int.TryParse(text, out var i)) return new SnippetValue { Type = 2, I32 = i };
        if (text.Contains('.') && float.TryParse(text, System.Globalization.CultureInfo.InvariantCulture, out var f)) return new SnippetValue { Type = 0, F32 = f };
        if (bool.TryParse(text, out var b)) return new SnippetValue { Type = 4, B = (byte)(b ? 1 : 0) };
        var utf8 = Marshal.StringToCoTaskMemUTF8(text);
        keep.Add(utf8);
        return new SnippetValue { Type = 6, Str = utf8, StrLen = Encoding.UTF8.GetByteCount(text) };
    }

    public readonly string Show(string text) => Type switch
    {
        0 => F32.ToString(System.Globalization.CultureInfo.InvariantCulture),
        1 => F64.ToString(System.Globalization.CultureInfo.InvariantCulture),
        2 => I32.ToString(),
        3 => I64.ToString(),
        4 => (B != 0).ToString(),
        5 => $"0x{I64:X}",
        _ => $"\"{text}\""
    };
}

[StructLayout(LayoutKind.Sequential)]
internal unsafe struct SnippetEntryArgs
{
    public int Index;
    public int Found;
    public int NameLen;
    public fixed byte Name[128];
    public int ParamCount;
    public fixed byte ParamTypes[16];
}

[StructLayout(LayoutKind.Sequential)]
internal unsafe struct SnippetBeginArgs
{
    public int NameLen;
    public fixed byte Name[128];
    public int ArgCount;
    public nint ArgsPtr;
}

[StructLayout(LayoutKind.Sequential)]
internal unsafe struct SnippetCallArgs
{
    public int NameLen;
    public fixed byte Name[128];
    public int ArgCount;
    public nint ArgsPtr;
    public int Ok;
    public int HasReturn;
    public SnippetValue Return;
    public int ReturnStrLen;
    public fixed byte ReturnStr[512];
    public int ErrorLen;
    public fixed byte Error[512];
}

[StructLayout(LayoutKind.Sequential)]
internal unsafe struct SnippetPollArgs
{
    public int Done;
    public int Ok;
    public int HasReturn;
    public SnippetValue Return;
    public int ReturnStrLen;
    public fixed byte ReturnStr[512];
    public int ErrorLen;
    public fixed byte Error[512];
}

[StructLayout(LayoutKind.Sequential)]
internal unsafe struct NativeComponentEntryArgs
{
    public int Index;
    public int NameLength;
    public fixed char Name[2048];
    public int Size;
    public byte Blittable;
}

[StructLayout(LayoutKind.Sequential)]
internal unsafe struct ResolveNativeComponentNameArgs
{
    public int InputNameLength;
    public fixed char InputName[2048];
    public int OutputNameLength;
    public fixed char OutputName[2048];
}

/// <summary>The reconnect hand-off the game keeps across a level reload: connected, has-area, then the area's 256-byte name.</summary>
[StructLayout(LayoutKind.Sequential)]
internal unsafe struct ReconnectHandoff
{
    public byte WasConnected;
    public byte HasArea;
    public fixed byte AreaId[256];

    public string Area
    {
        get
        {
            fixed (byte* name = AreaId)
                return Marshal.PtrToStringUTF8((nint)name)!;
        }
    }
}
