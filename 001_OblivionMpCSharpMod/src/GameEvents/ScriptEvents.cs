/*
 * Interop event structs for a change to a reference's script variables, a change to the last
 * finished sequence, and a shield bash hit. The first two propagate to the ECS only. The bash hit
 * is ownership-based and carries raw attacker and struck pointers with an action index.
 */
using System.ComponentModel;
using Friflo.Engine.ECS;
using OblivionMpCSharpMod.ECS.Values;
using BraviLor.Api.Interop.Registry;
using BraviLor.Api.Mapping.Tags;
using BraviLor.Native;
using BraviLor.Native.Container;

namespace OblivionMpCSharpMod.GameEvents;

[InteropType]
public partial struct ScriptVariablesChangeRequestedEvent : IAlwaysPropagatesToEcsOnly
{
    /// <summary>
    /// Capacity is a constant on the type, fixed at 64.
    /// </summary>
    public const int Capacity = 64;

    public uint RefId;
    public uint RollIndex;
    public int Count;

    public uint ScriptId;

    public ScriptVariableBuffer Variables;
}

[InteropType]
public partial struct SequenceChangeRequestedEvent : IAlwaysPropagatesToEcsOnly
{
    public uint RefId;
    public NativeString64 LastFinished;
}

[InteropType]
[EditorBrowsable(EditorBrowsableState.Never)]
public partial struct ShieldBashHitEvent : IOwnershipBased
{
    /// <summary>
    /// Attacker and Struck are raw native pointers, as in the other hit event.
    /// </summary>
    public IntPtr Attacker;
    public IntPtr Struck;
    public uint ActionIndex;

    public ShieldBashHitEvent(IntPtr attacker, IntPtr struck, uint actionIndex)
    {
        Attacker = attacker;
        Struck = struck;
        ActionIndex = actionIndex;
    }
}
