namespace OblivionMP.SDK.Common;

/// <summary>
/// The mod's own verbs with the server, by code within <see cref="ServerRpcManifest"/>'s server
/// block: the mod's RpcHandlers send and receive exactly these codes plus the block's offset.
/// </summary>
public static class CoreRpcContracts
{
    public const ushort DiscoveredCellActors = 13;
    public const ushort DiscoveredCellSpawners = 14;
    public const ushort DiscoveredLeveledLists = 15;
    public const ushort DiscoveredUnmappedActor = 16;
    public const ushort MarkCellDiscovered = 17;
    public const ushort NpcFollowedThroughDoor = 18;

    /// <summary>The only server-to-client verb of the set.</summary>
    public const ushort NpcFoundInAnotherArea = 19;

    public const ushort NpcLeftThroughDoor = 20;
    public const ushort NpcStayedBehind = 21;
    public const ushort RotateCellMasters = 22;
    public const ushort SummonEnded = 23;
    public const ushort SummonRequested = 24;
}
