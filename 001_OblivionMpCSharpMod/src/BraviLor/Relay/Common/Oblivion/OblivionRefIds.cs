namespace BraviLor.Relay.Common.Oblivion;

/// <summary>
/// Rules on the reference ids entities carry over the network.
/// </summary>
public static class OblivionRefIds
{
    /// <summary>
    /// The game gives references created while it runs the load order's last index, 0xFF. A
    /// reference the server made up has no plugin behind it either, so the server hands out ids in
    /// that same range; a client never sends its own runtime ids, so such an id in a networked
    /// component is always the server's and names nothing in this client's game.
    /// </summary>
    private const uint RuntimeIndex = 0xFF000000;

    /// <summary>
    /// True for an id the server assigned, which no reference in this client's game carries: the
    /// entity has to be linked through its local ref id or materialized from its base form.
    /// </summary>
    public static bool IsServerAssigned(uint refId) => (refId & RuntimeIndex) == RuntimeIndex;
}
