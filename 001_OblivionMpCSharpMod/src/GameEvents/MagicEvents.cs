/*
 * Interop event structs for spell casts, projectile aim updates, spell release casts and consuming
 * items. Each is ownership-based, hidden from editor browsing, and carries a raw actor pointer
 * plus the form, aim or index data of the action. Every constructor copies its arguments into the
 * matching fields one-to-one.
 */
using System.ComponentModel;
using System.Numerics;
using Friflo.Engine.ECS;
using BraviLor.Api.Interop.Registry;
using BraviLor.Api.Mapping.Tags;
using BraviLor.Relay.Common.Oblivion.ECS.Values;

namespace OblivionMpCSharpMod.GameEvents;

[InteropType]
[EditorBrowsable(EditorBrowsableState.Never)]
public partial struct SpellCastEvent : IOwnershipBased
{
    /// <summary>
    /// Caster is a raw native pointer to the casting actor, not a form or ref id.
    /// </summary>
    public IntPtr Caster;
    public uint MagicFormId;

    public SpellCastEvent(IntPtr caster, uint magicFormId)
    {
        Caster = caster;
        MagicFormId = magicFormId;
    }
}

[InteropType]
[EditorBrowsable(EditorBrowsableState.Never)]
public partial struct ProjectileAimUpdateEvent : IOwnershipBased
{
    public IntPtr Caster;
    public Vector3 SpawnPosition;
    public Vector3 AimDirection;
    /// <summary>
    /// CastIndex has the same name and type as the one in SpellReleaseCastEvent.
    /// </summary>
    public uint CastIndex;

    public ProjectileAimUpdateEvent(IntPtr caster, Vector3 spawnPosition, Vector3 aimDirection, uint castIndex)
    {
        Caster = caster;
        SpawnPosition = spawnPosition;
        AimDirection = aimDirection;
        CastIndex = castIndex;
    }
}

[InteropType]
[EditorBrowsable(EditorBrowsableState.Never)]
public partial struct SpellReleaseCastEvent : IOwnershipBased
{
    public IntPtr Caster;
    /// <summary>
    /// IsStaff is a byte rather than a bool, so the constructor takes a byte and callers pass its
    /// numeric value.
    /// </summary>
    public byte IsStaff;
    public Vector3 AimDirection;
    public uint CastIndex;

    public SpellReleaseCastEvent(IntPtr caster, byte isStaff, Vector3 aimDirection, uint castIndex)
    {
        Caster = caster;
        IsStaff = isStaff;
        AimDirection = aimDirection;
        CastIndex = castIndex;
    }
}

[InteropType]
[EditorBrowsable(EditorBrowsableState.Never)]
public partial struct PlayerConsumeEvent : IOwnershipBased
{
    /// <summary>
    /// Here the pointer field is named Actor rather than Caster, but it is likewise a raw native
    /// pointer.
    /// </summary>
    public IntPtr Actor;
    public uint FormId;
    public ConsumeKind Kind;

    public PlayerConsumeEvent(IntPtr actor, uint formId, ConsumeKind kind)
    {
        Actor = actor;
        FormId = formId;
        Kind = kind;
    }
}
