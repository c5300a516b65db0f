using System.Runtime.InteropServices;

namespace BraviLor.Relay.Common.Oblivion;

/// <summary>
/// A form id as the game numbers it: the top byte is the plugin's index in the load order, the rest
/// the form within it. Typed so a form id is not mixed up with a reference id or a count.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public readonly record struct FormId(uint Value)
{
    public static explicit operator uint(FormId formId) => formId.Value;

    /// <summary>
    /// Hexadecimal, the way the game's console and the logs show form ids.
    /// </summary>
    public override string ToString() => Value.ToString("X8");
}
