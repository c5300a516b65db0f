using System.Numerics;
using BraviLor.Relay.Common.Oblivion.ECS.Values;
using OblivionMP.SDK.Common.Archetypes;

namespace OblivionMP.SDK.Common.Events;

/// <summary>
/// A character sat, slept or mounted on a piece of furniture (the marker says where on it), so
/// every other game docks its copy the same way.
/// </summary>
public struct DockEvent
{
    public Character Character;
    public Furniture Furniture;
    public SitSleepState SitSleepState;
    public uint MarkerNumber;
    public uint MarkerIndex;
    public uint HorseEntryPoint;
}

/// <summary>A character got up from the furniture it was docked on.</summary>
public struct UndockEvent
{
    public Character Character;
}

/// <summary>
/// A character ate, drank or read an item. The item goes as a network form id, since a dynamic
/// form has a different local id in each game.
/// </summary>
public struct PlayerConsumeEvent
{
    public Character Character;
    public NetworkFormId Item;
    public ConsumeKind Kind;
}

/// <summary>A character began casting a spell, named by its network form id.</summary>
public struct SpellCastEvent
{
    public Character Caster;
    public NetworkFormId Spell;
}

/// <summary>A character released a cast, from the hand or from a staff, towards a direction.</summary>
public struct SpellReleaseCastEvent
{
    public Character Caster;
    public bool IsStaff;
    public Vector3 AimDirection;

    /// <summary>Counts the caster's casts, so each game pairs the release with its own cast.</summary>
    public uint CastIndex;
}

/// <summary>A character struck another with a shield bash.</summary>
public struct ShieldBashEvent
{
    public Character Attacker;
    public Character Struck;

    /// <summary>Counts the attacker's actions, so each game pairs the hit with its swing.</summary>
    public uint ActionIndex;
}
