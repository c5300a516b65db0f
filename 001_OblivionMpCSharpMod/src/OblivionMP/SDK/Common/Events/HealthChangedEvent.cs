using OblivionMP.SDK.Common.Archetypes;
using OblivionMP.SDK.Common.Archetypes.Mixins;

namespace OblivionMP.SDK.Common.Events;

/// <summary>
/// Health of a victim changed by an amount, negative for damage; the attacker is null when no
/// character caused it.
/// </summary>
public struct HealthChangedEvent
{
    public Character? Attacker;
    public Vitals Victim;
    public float Amount;
}
