using System.Runtime.InteropServices;

namespace BraviLor.Relay.Common.Oblivion.ECS.Values;

/// <summary>
/// One variable of a reference's script: its index in the script, and its value, which the game
/// keeps as a double for every variable type.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct ScriptVariable
{
    public uint Index;
    public double Value;
}
