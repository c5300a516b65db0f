using System.ComponentModel;
using BraviLor.Api.Interop.Registry;
using BraviLor.Api.Mapping.Tags;

namespace OblivionMpCSharpMod.GameEvents;

/// <summary>
/// Health changed on a Character/Player.
/// Native params: Actor, DamagedBy, DamageAmount.
/// </summary>
#pragma warning disable CS1591 // Missing XML comment
[EditorBrowsable(EditorBrowsableState.Never)]
[InteropType]
public partial struct HealthChangedEvent(
    IntPtr victim,
    IntPtr source,
    float amount
) : IOwnershipBased, IInteropType
{
    /// <summary>
    /// ActorValues pointer and/or Character ref id
    /// </summary>
    public IntPtr Victim = victim;
    /// <summary>
    /// ActorValues pointer and/or Character ref id
    /// </summary>
    public IntPtr Source = source;
    /// <summary>
    /// Amount of the health change, as passed by the native DamageAmount parameter.
    /// </summary>
    public float Amount = amount;

    /// <summary>
    /// Class id is assigned by the interop registry.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static int Id;
    int IInteropType.GetClassId() => Id;
}
#pragma warning restore CS1591 // Missing XML comment
