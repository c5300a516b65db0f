using BraviLor.Api.Idents;
using BraviLor.Relay.Common.Oblivion;
using OblivionMP.SDK.Common.Archetypes;

namespace OblivionMP.SDK.Common.Events;

/// <summary>
/// A character activated a scripted reference. The seed lets every game that replays the event
/// roll the script's random numbers the same way.
/// </summary>
public struct ScriptActivationEvent
{
    public Character Instigator;
    public AreaId Area;
    public uint RefId;
    public FormId Script;
    public ulong Seed;
}

/// <summary>A character entered a scripted trigger.</summary>
public struct ScriptTriggerEnteredEvent
{
    public Character Actor;
    public AreaId Area;
    public uint RefId;
    public FormId Script;
}

/// <summary>A character left a scripted trigger.</summary>
public struct ScriptTriggerLeftEvent
{
    public Character Actor;
    public AreaId Area;
    public uint RefId;
    public FormId Script;
}

/// <summary>A character hit a scripted reference.</summary>
public struct ScriptHitEvent
{
    public Character Attacker;
    public AreaId Area;
    public uint RefId;
    public FormId Script;
}

/// <summary>A character hit a scripted reference with a given weapon, which the script tests.</summary>
public struct ScriptHitWithEvent
{
    public Character Attacker;
    public AreaId Area;
    public uint RefId;
    public FormId Script;
    public FormId Weapon;
}

/// <summary>A player chose a button of a script's message box.</summary>
public struct ScriptButtonChosenEvent
{
    public MainCharacter Player;
    public AreaId Area;
    public uint RefId;
    public FormId Script;
    public sbyte Button;
}

/// <summary>
/// A dialogue topic's result script ran for a character; the seed keeps its random numbers the
/// same in every game.
/// </summary>
public struct ScriptDialogueResultEvent
{
    public Character Talker;
    public AreaId Area;
    public uint RefId;
    public FormId TopicInfo;
    public ulong Seed;
}

/// <summary>
/// Why a script event was kept to the client that raised it. The reasons are named by the mod that
/// refuses it; the SDK only logs them.
/// </summary>
public enum ScriptEventReject
{
}
