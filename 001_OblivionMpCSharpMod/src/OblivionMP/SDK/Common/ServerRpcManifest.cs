namespace OblivionMP.SDK.Common;

/// <summary>
/// The blocks of relay codes the contract sets of this mod use. At start every loaded copy of this
/// class is found by name and given the same offsets, by <see cref="Id"/>; the handlers add the
/// offset to each verb's code in <see cref="CoreRpcContracts"/> and <see cref="GameplayRpcContracts"/>.
/// </summary>
public static class ServerRpcManifest
{
    /// <summary>
    /// Groups the copies of this manifest loaded in several load contexts, so they share one block.
    /// </summary>
    public static readonly string Id = "OblivionMP.SDK.Common.ServerRpcManifest";

    /// <summary>
    /// Codes reserved for client-server verbs: every code up to the highest one used.
    /// </summary>
    public static readonly ushort TotalEventCount = CoreRpcContracts.SummonRequested + 1;

    /// <summary>
    /// Codes reserved for client-to-client verbs: every code up to the highest one used.
    /// </summary>
    public static readonly ushort TotalClientEventCount = GameplayRpcContracts.ProjectileAimUpdate + 1;

    /// <summary>
    /// Start of the client-server block, assigned once at start before any verb is sent.
    /// </summary>
    public static ushort Offset { get; set; }

    /// <summary>
    /// Start of the client-to-client block, assigned once at start before any verb is sent.
    /// </summary>
    public static ushort ClientOffset { get; set; }
}
