using System.Runtime.InteropServices;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Native.LowLevel;
using BraviLor.Relay.Common.Oblivion.ECS.Values;

namespace BraviLor.Relay.Common.Oblivion.ECS.Components;

/// <summary>
/// The variables of a reference's script, so a script that changed them in one game finds them
/// changed in every other.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct ScriptVariablesComponent : INetworkedComponent
{
    public FormId Script;

    /// <summary>Orders the snapshots of one reference's variables; a newer one has a higher index.</summary>
    public uint RollIndex;
    public InlineList<ScriptVariable, Storage32<ScriptVariable>> Variables;
}
