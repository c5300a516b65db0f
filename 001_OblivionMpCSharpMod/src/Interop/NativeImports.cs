using System.Runtime.InteropServices;

namespace OblivionMpCSharpMod.Interop;

/// <summary>
/// Calls into the game that go outside the <see cref="NativeBinding"/> structs. The game's native
/// side fills these pointers when it loads the mod; before that, log lines go to standard error,
/// so nothing logged during the first calls is lost.
/// </summary>
internal static unsafe class NativeImports
{
    /// <summary><c>void LogMessage(int level, const char* utf8Message)</c>.</summary>
    internal static nint LogMessagePtr;

    public static void LogMessage(int level, string message)
    {
        if (LogMessagePtr == 0)
        {
            Console.Error.Write(message);
            return;
        }

        var utf8 = Marshal.StringToCoTaskMemUTF8(message);
        try
        {
            ((delegate* unmanaged[Cdecl]<int, nint, void>)LogMessagePtr)(level, utf8);
        }
        finally
        {
            Marshal.FreeCoTaskMem(utf8);
        }
    }

    /// <summary><c>void SetPlayerNickname(uint playerId, const char* utf8Nickname)</c>.</summary>
    internal static nint SetPlayerNicknamePtr;

    /// <summary>
    /// Nicknames are sent again on every update, so one sent before the game fills the pointer is
    /// dropped rather than kept.
    /// </summary>
    public static void SetPlayerNickname(uint playerId, string nickname)
    {
        if (SetPlayerNicknamePtr == 0)
        {
            return;
        }

        var utf8 = Marshal.StringToCoTaskMemUTF8(nickname);
        try
        {
            ((delegate* unmanaged[Cdecl]<uint, nint, void>)SetPlayerNicknamePtr)(playerId, utf8);
        }
        finally
        {
            Marshal.FreeCoTaskMem(utf8);
        }
    }
}
