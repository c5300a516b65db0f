namespace OblivionMpCSharpMod.SnippetRuntime;

/// <summary>
/// The fixed primitive set a snippet's parameters and return map to. The value is the type byte
/// of a <see cref="SnippetValueNative"/> slot and of <c>SnippetEntryArgs.ParamTypes</c>, so the
/// numbering is the wire format shared with the native side.
/// </summary>
public enum SnippetType : byte
{
    Float = 0,
    Double = 1,
    Int = 2,
    Long = 3,
    Bool = 4,
    Ptr = 5,
    WString = 6
}
