namespace BraviLor.Relay.Common.Oblivion.Rpc;

/// <summary>
/// Why an item changes hands, as the game reports it; the server settles each cause its own way.
/// </summary>
public enum ItemTransferCause : byte
{
    PickedUp,
    Drop,
    Create,
}

/// <summary>
/// What holds an item on one side of a transfer, which says what the side's ref id names.
/// </summary>
public enum ItemHolderKind : byte
{
    /// <summary>No side: the item comes from nowhere or goes nowhere, its ref id is unused.</summary>
    Nobody,
    LocalPlayer,
    Actor,
    Container,
    ContainerRef,
}

/// <summary>
/// A door opening or closing, the game's own number for the change.
/// </summary>
public enum DoorTransition : byte
{
}

/// <summary>
/// What changed a lock, the game's own number for it.
/// </summary>
public enum LockChangeSource : byte
{
}

/// <summary>
/// Which of the game's script events fired on a reference.
/// </summary>
public enum ScriptEventKind : byte
{
    Activation,
    TriggerEnter,
    TriggerLeave,
    Hit,
    HitWith,
    MessageBoxButton,
    DialogueResult,
}
