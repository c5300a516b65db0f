using System.ComponentModel;
using Friflo.Engine.ECS;
using BraviLor.Api.Interop.Registry;
using BraviLor.Api.Mapping.Tags;

namespace OblivionMpCSharpMod.GameEvents;

/// <summary>
/// From the attacker's client, we hit another entity's actor.
///
/// <para>
/// <see cref="Attacker"/> and <see cref="Struck"/> are both raw pointers, not references.
/// </para>
/// </summary>
[InteropType]
[EditorBrowsable(EditorBrowsableState.Never)]
public partial struct MeleeHitEvent : IOwnershipBased
{
    /// <summary>
    /// Raw pointers are only meaningful in the sending process and must be mapped to entities
    /// before anything leaves this client.
    /// </summary>
    public IntPtr Attacker;
    public IntPtr Struck;

    public byte IsPowerAttack;

    /// <summary>
    /// Multiplier applied on a critical hit, carried as sent by the attacker's client.
    /// </summary>
    public float CritDamageMultiplier;

    /// <summary>
    /// ActionIndex identifies which swing this hit belongs to, letting repeated hits from one swing
    /// be recognised.
    /// </summary>
    public uint ActionIndex;

    public MeleeHitEvent(IntPtr attacker, IntPtr struck, byte isPowerAttack, float critDamageMultiplier, uint actionIndex)
    {
        Attacker = attacker;
        Struck = struck;
        IsPowerAttack = isPowerAttack;
        CritDamageMultiplier = critDamageMultiplier;
        ActionIndex = actionIndex;
    }
}
