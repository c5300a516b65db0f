namespace OblivionMP.SDK.Common;

/// <summary>
/// Why an action taken for the whole group (a time skip) is refused: another player is busy.
/// Combat outranks dialogue.
/// </summary>
public enum GroupActionRejectReason
{
    None,
    PlayerInCombat,
    PlayerInDialogue,
}
