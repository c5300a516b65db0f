using BraviLor.Api.Interop.Registry;
using BraviLor.Api.Mapping.Tags;
using BraviLor.Relay.Common.Oblivion.Rpc;

namespace OblivionMpCSharpMod.GameEvents;

[InteropType]
public partial struct ScriptEventDetectedEvent : IAlwaysPropagatesToEcsOnly
{
    public ScriptEventKind Kind;

    /// <summary>The affected activator.</summary>
    public uint RefId;

    /// <summary>The actor the game established caused it.</summary>
    public uint InstigatorRefId;

    /// <summary>Zero when <see cref="Kind"/> is <see cref="ScriptEventKind.ActivatedByActivator"/>.</summary>
    public uint FormId;

    /// <summary>
    /// Button index pressed; signed so a negative value can stand for none.
    /// </summary>
    public sbyte Button;

    /// <summary>
    /// Script that reacted, carried so the receiver runs the same script.
    /// </summary>
    public uint ScriptId;

    /// <summary>
    /// Zero unless a <see cref="ScriptEventKind.PressedButtonPersuasion"/>, the roll's identity,
    /// keyed per-container by its arguments.
    /// </summary>
    public ulong Seed;
}

/// <summary>
/// Whichever of the three fired, where we reacted to it.
/// </summary>
/// <seealso cref="ScriptEventDetectedEvent"/>
[InteropType]
public partial struct ScriptEventReceivedEvent : IAlwaysPropagates
{
    public ScriptEventKind Kind;

    /// <inheritdoc cref="ScriptEventDetectedEvent.RefId"/>
    public uint RefId;

    /// <inheritdoc cref="ScriptEventDetectedEvent.InstigatorRefId"/>
    public uint InstigatorRefId;

    /// <inheritdoc cref="ScriptEventDetectedEvent.FormId"/>
    public uint FormId;

    /// <summary>
    /// Same meaning as in ScriptEventDetectedEvent.Button.
    /// </summary>
    public sbyte Button;

    /// <summary>
    /// Zero unless a <see cref="ScriptEventKind.PressedButtonPersuasion"/>, the roll's identity,
    /// keyed per-container by its arguments.
    /// </summary>
    public ulong Seed;
}
