using BraviLor.Relay.Common.Oblivion.Rpc;
using OblivionMP.SDK.Common.Archetypes;

namespace OblivionMP.SDK.Common.Events;

/// <summary>
/// A player's game asks the server to open, close or otherwise move a door, by the door's server
/// ref id; the server's door state is what every game then shows.
/// </summary>
public struct DoorTransitionEvent
{
    public MainCharacter Actor;
    public uint RefId;
    public DoorTransition Transition;
    public DoorTransitionSource Source;
}

/// <summary>Who moved the door: someone activating it, or a script.</summary>
public enum DoorTransitionSource
{
    Door,
    Scripted,
}

/// <summary>
/// Why a door transition was refused. The reasons are named by the mod that refuses it; a refused
/// transition is only logged here, and the server's state comes back.
/// </summary>
public enum DoorTransitionReject
{
}
