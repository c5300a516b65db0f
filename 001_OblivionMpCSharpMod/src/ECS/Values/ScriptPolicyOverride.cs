using System.Runtime.InteropServices;

namespace OblivionMpCSharpMod.ECS.Values;

/// <summary>
/// The script policy the server set for one reference, named by this client's ref id, handed to
/// the game in an array so it applies every override at once.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct ScriptPolicyOverride
{
    public uint RefId;
    public byte Policy;
}
